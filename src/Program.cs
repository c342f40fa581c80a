/*
 * Unpacks an embedded installer and setup page into a fresh temp folder, then shows a setup window
 * or, with /selftest, runs a silent install and uninstall into a temp folder and reports the
 * results on the console. Main extracts the Payload, points managed assembly resolution and the
 * native DLL search at the extracted lib folder, and calls Payload.Cleanup on the way out.
 * InstallRunner validates the target folder, starts the installer with a quoted command line, and
 * polls its log through LogProgress to report percentages. On cancellation it stops the
 * installer's process tree and runs the uninstaller. Extract must run before anything reads paths
 * under Root, because it creates that folder and writes the setup-data.js script beside the page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace EldeDor
{
    internal static class Program
    {
        /// <summary>
        /// Used below to add the extracted lib folder to the native DLL search path.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)] static extern bool SetDllDirectory(string path);
        [DllImport("kernel32.dll")] static extern bool AttachConsole(uint processId);
        [DllImport("kernel32.dll")] static extern IntPtr GetStdHandle(int handle);

        static Action<int,string> reporter;

        [STAThread]
        static int Main(string[] args)
        {
            // /selftest is recognised only as the first argument, in any letter case, and only
            // then is a console attached.
            bool selfTest = args.Length > 0 && args[0].Equals("/selftest", StringComparison.OrdinalIgnoreCase);
            if (selfTest) ConnectConsole();
            // Declared outside the try so that the finally block can clean up even when Extract
            // fails partway.
            Payload payload = null;
            try
            {
                // Accepts either no arguments or exactly "/selftest <dir>". Any other shape,
                // including /selftest alone, throws and ends in exit code 1 through the catch
                // below.
                if (args.Length != 0 && (!selfTest || args.Length != 2))
                    throw new ArgumentException("Usage: EldeDor.exe [/selftest \"<empty temp directory>\"]");
                payload = new Payload();
                payload.Extract();
                // The two WebView2 managed assemblies are loaded as bytes from the extracted lib
                // folder. Returning null for every other name lets normal resolution continue.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
                    string n = new AssemblyName(e.Name).Name;
                    if (n != "Microsoft.Web.WebView2.Core" && n != "Microsoft.Web.WebView2.WinForms") return null;
                    string p = Path.Combine(payload.Root, "lib", n + ".dll");
                    return Assembly.Load(File.ReadAllBytes(p));
                };
                // A failure here aborts before any window is created.
                if (!SetDllDirectory(Path.Combine(payload.Root, "lib")))
                    throw new IOException("The local WebView2 loader could not be selected.");
                if (selfTest) return SelfTest(payload, args[1]);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // RunWindow is kept out of line, so the types it references are resolved when it
                // is compiled, which is after the resolve handler above is registered.
                return RunWindow(payload);
            }
            catch (Exception ex)
            {
                // Both paths return 1. Self-test failures go to the console in the same "exit
                // code" format as a normal self-test run.
                if (selfTest) Console.WriteLine("failed: " + ex.Message + "\nexit code: 1");
                else MessageBox.Show("Setup could not start: " + ex.Message, "EldeDor",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            finally { if (payload != null) payload.Cleanup(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static int RunWindow(Payload payload)
        {
            // Any exception while constructing or running the form leads to PlainFallback instead
            // of the error box in Main.
            try { Application.Run(new SetupForm(payload)); return 0; }
            catch (Exception ex) { return PlainFallback(payload, ex.Message); }
        }

        /// <summary>
        /// Offers to run the installer with its own interface. Answering No returns 1; answering
        /// Yes returns the installer's exit code.
        /// </summary>
        internal static int PlainFallback(Payload payload, string reason)
        {
            DialogResult answer = MessageBox.Show("The setup window needs Microsoft WebView2 (https://developer.microsoft.com/microsoft-edge/webview2/); run the plain installer instead?",
                "EldeDor", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (answer != DialogResult.Yes) return 1;
            // Main's finally runs Cleanup only after this returns, so waiting keeps the extracted
            // installer in place while it runs.
            using (Process child = Process.Start(new ProcessStartInfo(payload.Installer) { UseShellExecute = false }))
            { child.WaitForExit(); return child.ExitCode; }
        }

        static void ConnectConsole()
        {
            // -11 is the standard output handle. When it is missing or invalid, the process
            // attaches to its parent's console, which the all-ones value passed to AttachConsole
            // selects.
            IntPtr output = GetStdHandle(-11);
            if (output == IntPtr.Zero || output == new IntPtr(-1)) AttachConsole(unchecked((uint)-1));
            // UTF-8 without a byte order mark, with AutoFlush, so each line reaches the console as
            // soon as it is written.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
        }

        static int SelfTest(Payload payload, string requested)
        {
            string dir = InstallRunner.ValidateDirectory(requested);
            // Ends with exactly one separator, so the prefix test matches whole folder names. For
            // TEMP C:\T, tempRoot is C:\T\, which rejects C:\TX, and the temp folder itself fails
            // the length test.
            string tempRoot = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!dir.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase) || dir.Length <= tempRoot.Length)
                throw new ArgumentException("Self-test requires an empty directory below TEMP.");
            // A directory that does not exist yet is accepted; an existing one must be empty.
            if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length != 0)
                throw new ArgumentException("Self-test will not use a nonempty directory.");
            // Refuses to run if the uninstall key is present under either hive, so the test never
            // uninstalls an existing copy.
            if (Payload.HasRegisteredInstall()) throw new InvalidOperationException(
                "Self-test requires a Windows account without DRAMEVAN Recorder installed.");
            InstallRunner runner = new InstallRunner(payload);
            InstallResult result; int uninstaller;
            // The uninstaller runs in the finally block even when Run throws; in that case the
            // exception still propagates afterwards.
            try
            {
                result = runner.Run(dir, false, true, CancellationToken.None,
                    (percent,line) => Console.WriteLine("progress " + percent + "%: " + line));
                Console.WriteLine("installer exit code: " + result.ExitCode);
                Console.WriteLine(result.Sentence);
            }
            finally { uninstaller = InstallRunner.Uninstall(dir); }
            Console.WriteLine("uninstaller exit code: " + uninstaller);
            bool removed = false;
            // Checks up to 150 times at 100 ms intervals, roughly 15 seconds, for both the program
            // and the uninstaller to be gone.
            for (int i = 0; i < 150 && !removed; i++)
            {
                removed = !File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe")) &&
                    !File.Exists(Path.Combine(dir, "unins000.exe"));
                if (!removed) Thread.Sleep(100);
            }
            // Passes only when the install succeeded, the uninstaller returned 0 and both files
            // were removed.
            int code = result.Success && uninstaller == 0 && removed ? 0 : 1;
            Console.WriteLine("self-test exit code: " + code);
            return code;
        }
    }

    internal sealed class Payload
    {
        const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A7C1E9D4-5B2F-4E3A-9C61-2F4D8A0B7E15}_is1";

        /// <summary>
        /// Unique per run: "eldedor-" followed by 32 hex digits, the exact shape that Cleanup's
        /// script checks before deleting.
        /// </summary>
        internal readonly string Root = Path.Combine(Path.GetTempPath(),
            "eldedor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Extract replaces this default with a usable per-user InstallLocation when one is
        /// registered.
        /// </summary>
        internal string DefaultDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "DRAMEVAN Recorder");
        internal string Installer { get { return Path.Combine(Root, "installer.exe"); } }
        internal string Page { get { return Path.Combine(Root, "setup-ui", "index.html"); } }

        internal static bool HasRegisteredInstall()
        {
            RegistryKey[] roots = { Registry.CurrentUser, Registry.LocalMachine };
            foreach (RegistryKey root in roots)
                using (RegistryKey key = root.OpenSubKey(UninstallKey))
                    if (key != null) return true;
            return false;
        }

        /// <summary>
        /// Writes every resource with the prefix below under Root, checks that the installer and
        /// page exist, picks the default folder, then builds setup-data.js from metadata.json and
        /// the two text files.
        /// </summary>
        internal void Extract()
        {
            Directory.CreateDirectory(Root);
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string resource in assembly.GetManifestResourceNames())
            {
                // Slashes in a resource name become subfolders, so "dramevan/setup-ui/index.html"
                // is written to Root\setup-ui\index.html.
                if (!resource.StartsWith("dramevan/", StringComparison.Ordinal)) continue;
                string path = Path.GetFullPath(Path.Combine(Root, resource.Substring("dramevan/".Length).Replace('/', Path.DirectorySeparatorChar)));
                // After normalisation the path must stay inside Root, so a name with ".." segments
                // throws instead of writing elsewhere.
                if (!path.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Invalid embedded payload path.");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // CreateNew throws if two resources map to the same file.
                using (Stream input = assembly.GetManifestResourceStream(resource))
                using (FileStream output = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    input.CopyTo(output);
            }
            if (!File.Exists(Installer) || !File.Exists(Page))
                throw new IOException("The embedded installer or setup page is missing.");
            // Only the current-user hive is read here. ValidateDirectory throws on an unusable
            // registered location, which makes Extract fail.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                string location = key == null ? null : key.GetValue("InstallLocation") as string;
                if (!String.IsNullOrWhiteSpace(location)) DefaultDir = InstallRunner.ValidateDirectory(location);
            }
            // metadata.json must hold a JSON object. Its keys pass through, except defaultDir,
            // license and privacy, which are overwritten.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> data =
                serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Root, "metadata.json"), Encoding.UTF8));
            data["defaultDir"] = DefaultDir;
            data["license"] = File.ReadAllText(Path.Combine(Root, "setup-ui", "LICENSE.txt"), Encoding.UTF8);
            data["privacy"] = File.ReadAllText(Path.Combine(Root, "setup-ui", "PRIVACY.txt"), Encoding.UTF8);
            // Written as a script assignment in UTF-8 without a byte order mark.
            File.WriteAllText(Path.Combine(Root, "setup-ui", "setup-data.js"),
                "window.SETUP_DATA = " + serializer.Serialize(data) + ";", new UTF8Encoding(false));
        }

        /// <summary>
        /// Best effort; it never throws to the caller.
        /// </summary>
        internal void Cleanup()
        {
            if (!Directory.Exists(Root)) return;
            // The direct delete is tried first. Locked files make it fall through to the deferred
            // script below.
            try { Directory.Delete(Root, true); return; }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            // Doubling single quotes keeps the path intact inside a PowerShell single-quoted
            // string.
            string escaped = Root.Replace("'", "''");
            // The script waits for this process to exit and gives up unless the folder name
            // matches the Root pattern. It then retries removal up to 60 times at 500 ms
            // intervals, about 30 seconds.
            string script = "$p='" + escaped + "'; $parent=Get-Process -Id " + Process.GetCurrentProcess().Id +
                " -ErrorAction SilentlyContinue; if($parent){$parent.WaitForExit()}; " +
                "if([IO.Path]::GetFileName($p) -notmatch '^eldedor-[a-f0-9]{32}$'){exit 1}; " +
                "for($i=0;$i -lt 60;$i++){try{if(Test-Path -LiteralPath $p){Remove-Item -LiteralPath $p -Recurse -Force -ErrorAction Stop};exit 0}" +
                "catch{Start-Sleep -Milliseconds 500}};exit 1";
            try
            {
                // -EncodedCommand takes base64 of UTF-16LE text, which Encoding.Unicode produces,
                // so the script needs no command-line quoting. A failure to start the script is
                // ignored.
                Process.Start(new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
                    "WindowsPowerShell\\v1.0\\powershell.exe"), "-NoLogo -NoProfile -NonInteractive -EncodedCommand " +
                    Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
                { UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// ExitCode holds the installer's code, or 2 after cancellation, or -1 after any other
    /// exception; Sentence is text for the user.
    /// </summary>
    internal sealed class InstallResult
    {
        internal int ExitCode;
        internal bool Success;
        internal string Sentence;
    }

    internal sealed class InstallRunner
    {
        readonly Payload payload;
        internal InstallRunner(Payload payload) { this.payload = payload; }

        internal static string ValidateDirectory(string dir)
        {
            // Quote, CR, LF and NUL are rejected because they would break the installer command
            // line; only drive-letter paths are accepted, or rooted paths where there are no drives.
            if (String.IsNullOrWhiteSpace(dir) || dir.IndexOfAny(new[] { '"', '\r', '\n', '\0' }) >= 0 ||
                !Regex.IsMatch(dir, Path.DirectorySeparatorChar == '/' ? "^/" : @"^[A-Za-z]:[\\/]")) throw new ArgumentException("Choose a folder on a local drive.");
            // Trailing separators are removed, so "C:\Tools\" becomes "C:\Tools".
            string full = Path.GetFullPath(dir).TrimEnd('\\', '/');
            // After trimming, a drive root such as "C:\" is "C:" with length 2 and is rejected.
            // Mapped network drive letters are rejected through DriveInfo.
            if (full.Length <= 3 || new DriveInfo(Path.GetPathRoot(full)).DriveType == DriveType.Network)
                throw new ArgumentException("Choose a local folder, not a drive root or network location.");
            return full;
        }

        /// <summary>
        /// Applies Windows argument quoting: backslashes before a quote are doubled and the quote
        /// is escaped, and trailing backslashes are doubled so they do not escape the closing
        /// quote. For example, C:\a\ becomes "C:\a\\".
        /// </summary>
        internal static string Quote(string value)
        {
            return "\"" + Regex.Replace(value, @"(\\*)""" , @"$1$1\""") + new string('\\', TrailingSlashes(value)) + "\"";
        }

        static int TrailingSlashes(string value)
        {
            int n = 0;
            // Counts only the backslashes at the very end; "a\b\\" gives 2.
            for (int i = value.Length - 1; i >= 0 && value[i] == '\\'; i--) n++;
            return n;
        }

        /// <summary>
        /// Blocks until the installer exits or is stopped, and reports progress through the
        /// callback on the calling thread.
        /// </summary>
        internal InstallResult Run(string directory, bool desktop, bool selftest, CancellationToken cancel, Action<int, string> progress)
        {
            string dir = ValidateDirectory(directory);
            // A fresh log name inside Root means Poll only ever sees this run's output.
            string log = Path.Combine(payload.Root, "install-" + Guid.NewGuid().ToString("N") + ".log");
            // Estimates the file count as the installer size divided by 12 KiB, with a minimum of
            // 100. A 62,914,560-byte installer gives 5120.
            LogProgress bar = new LogProgress(Math.Max(100, (int)(new FileInfo(payload.Installer).Length / 12288L)));
            string args = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /SP- /LOG=" + Quote(log) + " /DIR=" + Quote(dir) +
                (desktop ? " /MERGETASKS=desktopicon" : " /MERGETASKS=!desktopicon") + (selftest ? " /NOICONS" : "");
            progress(0, "Preparing the program and its window.");
            Process child = null;
            try
            {
                // A cancellation before the start leaves child null, so the handler below skips
                // the uninstall.
                cancel.ThrowIfCancellationRequested();
                child = Process.Start(new ProcessStartInfo(payload.Installer, args)
                { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = payload.Root });
                // Reads the log every 300 ms and checks for cancellation after each read.
                while (!child.WaitForExit(300))
                {
                    bar.Poll(log, progress, false);
                    if (cancel.IsCancellationRequested) throw new OperationCanceledException();
                }
                // The final poll also takes a last line that has no newline.
                bar.Poll(log, progress, true);
                // A cancellation noticed after the installer has exited still uninstalls.
                if (cancel.IsCancellationRequested) throw new OperationCanceledException();
                int exit = child.ExitCode;
                // Exit code 0 alone is not enough; the program's executable must also exist in the
                // folder.
                bool ready = exit == 0 && File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe"));
                if (ready) progress(100, "DRAMEVAN Recorder is ready to open.");
                return new InstallResult { ExitCode = exit, Success = ready,
                    Sentence = ready ? "DRAMEVAN Recorder is installed." :
                        (exit == 0 ? "The installer finished, but DRAMEVAN Recorder.exe is missing." :
                        "The installer stopped with exit code " + exit + ". " + bar.LastSentence) };
            }
            catch (OperationCanceledException)
            {
                // Reports the last known percentage, so the bar does not jump back.
                progress(bar.Percent, "Cancelling setup and removing the installed program.");
                string stopError = StopAndWait(child);
                int exit = child == null ? 0 : Uninstall(dir);
                return new InstallResult { ExitCode = 2, Success = false,
                    Sentence = (exit == 0 ? "Setup was cancelled." + (stopError.Length == 0 ? "" : " " + stopError) :
                        "Setup was cancelled, but the uninstaller returned " + exit + "; remove DRAMEVAN Recorder from Settings > Apps. " + stopError) };
            }
            catch (Exception ex)
            {
                // Other failures stop the installer but do not uninstall.
                string stopError = StopAndWait(child);
                return new InstallResult { ExitCode = -1, Success = false, Sentence =
                    "Setup could not install the program: " + ex.Message + " " + stopError };
            }
            finally { if (child != null) child.Dispose(); }
        }

        /// <summary>
        /// Returns an empty string when stopping worked. Otherwise it waits without a time limit
        /// for the installer to exit, then returns a message.
        /// </summary>
        static string StopAndWait(Process child)
        {
            try { StopTree(child); return ""; }
            catch (Exception ex)
            {
                if (child != null) child.WaitForExit();
                return "Windows could not stop setup immediately: " + ex.Message;
            }
        }

        /// <summary>
        /// taskkill with /T /F ends the whole tree. It throws if taskkill runs past 15 seconds, or
        /// if it fails while the installer is still alive; afterwards it waits up to 15 seconds for
        /// the exit.
        /// </summary>
        static void StopTree(Process child)
        {
            if (child == null || child.HasExited) return;
            using (Process killer = Process.Start(new ProcessStartInfo(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe"), "/PID " + child.Id + " /T /F")
                { UseShellExecute = false, CreateNoWindow = true }))
                if (!killer.WaitForExit(15000) || (killer.ExitCode != 0 && !child.HasExited))
                    throw new IOException("The installer could not be stopped; wait for it to finish before removing files.");
            if (!child.WaitForExit(15000)) throw new IOException("The installer did not stop.");
        }

        internal static int Uninstall(string dir)
        {
            string exe = Path.Combine(dir, "unins000.exe");
            // Returns 0 when neither file is there, and -1 when the program exists without an
            // uninstaller.
            if (!File.Exists(exe)) return File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe")) ? -1 : 0;
            try
            {
                using (Process child = Process.Start(new ProcessStartInfo(exe,
                    "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART") { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = dir }))
                { child.WaitForExit(); return child.ExitCode; }
            }
            catch (Exception) { return -1; }
        }
    }

    /// <summary>
    /// Reads the growing log on each poll and processes only the new complete lines, turning known
    /// messages into a percentage and a status line.
    /// </summary>
    internal sealed class LogProgress
    {
        readonly int total;
        /// <summary>
        /// consumed is a character offset into the decoded log text; files counts the "Installing
        /// the file" lines seen so far.
        /// </summary>
        int consumed, files;
        internal int Percent;
        internal string LastSentence = "The installer wrote no log message.";
        internal LogProgress(int estimatedFiles) { total = Math.Max(1, estimatedFiles); }

        internal void Poll(string path, Action<int,string> progress, bool final)
        {
            if (!File.Exists(path)) return;
            string text;
            // Sharing ReadWrite and Delete lets the installer keep writing. An IOException skips
            // this poll, and the text is read again on the next one.
            try { using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true)) text = reader.ReadToEnd(); }
            catch (IOException) { return; }
            // Except on the final call, processing stops after the last newline, so a partly
            // written line waits for the next poll.
            int boundary = final ? text.Length : text.LastIndexOf('\n') + 1;
            if (boundary <= consumed) return;
            string[] lines = text.Substring(consumed, boundary - consumed).Split('\n');
            consumed = boundary;
            string detail = null;
            foreach (string raw in lines)
            {
                // Strips a leading date-and-time prefix, with optional fractional seconds, before
                // matching.
                string sentence = Regex.Replace(raw.Trim(), @"^\d{4}-\d\d-\d\d\s+\d\d:\d\d:\d\d(?:\.\d+)?\s*", "").Trim();
                if (sentence.Length == 0) continue;
                // Every non-empty line updates LastSentence, including lines that match none of
                // the checks below.
                LastSentence = "Last log message: " + sentence.TrimStart('*', ' ');
                if (sentence.IndexOf("Installing the file", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    files++;
                    // Moves from 5 to at most 94 and never goes down. With total 5120 and 2560
                    // files, 89*2560/5120 is 44.5, truncated to 44, which gives 49.
                    Percent = Math.Max(Percent, Math.Min(94, 5 + (int)(89.0 * files / total)));
                    detail = "Placing the program and its window.";
                }
                // Checks made later override the detail set by earlier ones, and the last matching
                // line in a batch wins.
                if (sentence.IndexOf(@"\runtime\", StringComparison.OrdinalIgnoreCase) >= 0)
                    detail = "Placing its own Python runtime, with every package.";
                if (sentence.IndexOf("Creating shortcut", StringComparison.OrdinalIgnoreCase) >= 0)
                { Percent = Math.Max(Percent, 97); detail = "Creating Start-menu and desktop shortcuts."; }
                if (sentence.IndexOf("Installation process succeeded", StringComparison.OrdinalIgnoreCase) >= 0)
                { Percent = Math.Max(Percent, 99); detail = "Finishing setup."; }
            }
            // Reports only when some line in this batch matched a known message.
            if (detail != null) progress(Percent, detail);
        }
    }
}
