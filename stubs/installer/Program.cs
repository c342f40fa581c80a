// Stands in for the real installer of DRAMEVAN Recorder, which is not to be had. It takes the
// command line that EldeDor gives the installer, places a few files and shortcuts while it writes
// the installer's log, registers the install, and as unins000.exe removes what it placed.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace EldeDor.StandIn
{
    internal static class Installer
    {
        const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A7C1E9D4-5B2F-4E3A-9C61-2F4D8A0B7E15}_is1";
        const string Record = "unins000.dat";

        static TextWriter log = TextWriter.Null;

        [STAThread]
        static int Main(string[] args)
        {
            string self = Assembly.GetExecutingAssembly().Location;
            string name = Path.GetFileName(self);
            if (name.Equals("unins000.exe", StringComparison.OrdinalIgnoreCase)) return Uninstall(Path.GetDirectoryName(self));
            if (name.Equals("DRAMEVAN Recorder.exe", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("This stands in for DRAMEVAN Recorder. It runs from " + Path.GetDirectoryName(self) + ".", "DRAMEVAN Recorder");
                return 0;
            }
            if (args.Length == 0) return AskAndInstall(self);
            string dir = null, tasks = "";
            bool icons = true;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/LOG=", StringComparison.OrdinalIgnoreCase))
                    log = new StreamWriter(new FileStream(arg.Substring(5), FileMode.Create, FileAccess.Write,
                        FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false)) { AutoFlush = true };
                else if (arg.StartsWith("/DIR=", StringComparison.OrdinalIgnoreCase)) dir = arg.Substring(5);
                else if (arg.StartsWith("/MERGETASKS=", StringComparison.OrdinalIgnoreCase)) tasks = arg.Substring(12);
                else if (arg.Equals("/NOICONS", StringComparison.OrdinalIgnoreCase)) icons = false;
            }
            // Only a /MERGETASKS value of exactly desktopicon asks for the desktop shortcut in
            // this stub, whereas an installer taking these switches reads a comma-separated task
            // list. Any switch other than these four is ignored.
            return Install(self, dir, tasks == "desktopicon", icons);
        }

        // Started with no arguments, as EldeDor's plain fallback starts it.
        static int AskAndInstall(string self)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs", "DRAMEVAN Recorder");
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                string location = key == null ? null : key.GetValue("InstallLocation") as string;
                if (!String.IsNullOrWhiteSpace(location)) dir = location;
            }
            if (MessageBox.Show("Install DRAMEVAN Recorder into " + dir + "?", "DRAMEVAN Recorder Setup",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return 1;
            int code = Install(self, dir, true, true);
            MessageBox.Show(code == 0 ? "DRAMEVAN Recorder is installed in " + dir + "." : "DRAMEVAN Recorder could not be installed.",
                "DRAMEVAN Recorder Setup");
            return code;
        }

        static int Install(string self, string dir, bool desktop, bool icons)
        {
            try
            {
                Directory.CreateDirectory(dir);
                byte[] program = File.ReadAllBytes(self);
                PlaceFile(dir, "unins000.exe", program);
                PlaceFile(dir, "DRAMEVAN Recorder.exe", program);
                PlaceFile(dir, "runtime\\python.exe", program);
                for (int i = 1; i <= 30; i++)
                    PlaceFile(dir, "runtime\\Lib\\package" + i + ".py", Encoding.UTF8.GetBytes("# A file of the stand-in runtime.\n"));
                string target = Path.Combine(dir, "DRAMEVAN Recorder.exe");
                if (desktop) PlaceShortcut(dir, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), target);
                if (icons) PlaceShortcut(dir, Environment.GetFolderPath(Environment.SpecialFolder.Programs), target);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKey)) key.SetValue("InstallLocation", dir);
                Log("Installation process succeeded.");
                return 0;
            }
            catch (Exception ex) { Log("Installation failed: " + ex.Message); return 1; }
        }

        // Each path is recorded before it is placed, so that an install stopped at any point can
        // be removed by the uninstaller.
        static void PlaceFile(string dir, string relative, byte[] content)
        {
            string path = Path.Combine(dir, relative.Replace('\\', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(path);
            if (!Directory.Exists(folder)) Remember(dir, folder);
            Directory.CreateDirectory(folder);
            Remember(dir, path);
            Log("Installing the file: " + dir + "\\" + relative);
            File.WriteAllBytes(path, content);
            // Each file adds a 100 ms pause that a real installer does not make, so the 33 files
            // placed here take at least about 3.3 seconds.
            Thread.Sleep(100);
        }

        static void PlaceShortcut(string dir, string folder, string target)
        {
            // Some systems have no such folder, and get no shortcut there.
            if (String.IsNullOrWhiteSpace(folder)) return;
            string path = Path.Combine(folder, "DRAMEVAN Recorder.lnk");
            Directory.CreateDirectory(folder);
            Remember(dir, path);
            Log("Creating shortcut: " + path);
            // The .lnk written here is a text file holding the target path, not a Windows shell
            // link.
            File.WriteAllText(path, target);
        }

        static void Remember(string dir, string path) { File.AppendAllText(Path.Combine(dir, Record), path + "\n"); }

        static void Log(string line) { log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line); }

        static int Uninstall(string dir)
        {
            string record = Path.Combine(dir, Record);
            string[] placed = File.Exists(record) ? File.ReadAllLines(record) : new string[0];
            // Newest first, so that each folder is empty by the time it is reached.
            for (int i = placed.Length - 1; i >= 0; i--)
            {
                if (File.Exists(placed[i])) File.Delete(placed[i]);
                else if (Directory.Exists(placed[i]) && Directory.GetFileSystemEntries(placed[i]).Length == 0) Directory.Delete(placed[i]);
            }
            File.Delete(record);
            if (Directory.GetFileSystemEntries(dir).Length == 0) Directory.Delete(dir);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            return 0;
        }
    }
}
