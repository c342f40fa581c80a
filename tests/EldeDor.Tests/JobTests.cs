using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Xunit;

namespace EldeDor.Tests
{
    /// <summary>
    /// Starts EldeDor.exe as a person would, each run with a home, TEMP and port of its own and with
    /// stubs/ on PATH, and plays the setup page over the WebView2 stand-in's /post and /poll.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
#if DEBUG
        const string Configuration = "Debug";
#else
        const string Configuration = "Release";
#endif
        readonly string scratch = Path.Combine(Path.GetTempPath(), "eldedor-tests-" + Guid.NewGuid().ToString("N"));
        readonly string home, temp, page;
        readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        readonly List<Dictionary<string, object>> answers = new List<Dictionary<string, object>>();
        Process child;

        public JobTests()
        {
            home = Directory.CreateDirectory(Path.Combine(scratch, "home")).FullName;
            temp = Directory.CreateDirectory(Path.Combine(scratch, "temp")).FullName;
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            page = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
        }

        public void Dispose()
        {
            if (child != null && !child.HasExited) child.Kill();
            Directory.Delete(scratch, true);
        }

        void Start(string arguments)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EldeDor.csproj"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(root, "bin", Configuration, "net48", "EldeDor.exe"), arguments)
            { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["PATH"] = Path.Combine(root, "stubs") + Path.PathSeparator + info.EnvironmentVariables["PATH"];
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["TMPDIR"] = temp;
            info.EnvironmentVariables["WEBVIEW2_STANDIN_PORT"] = new Uri(page).Port.ToString();
            child = Process.Start(info);
        }

        string Finish()
        {
            string output = child.StandardOutput.ReadToEnd().Replace("\r", "");
            Assert.True(child.WaitForExit(60000));
            return output;
        }

        void OpenWindow()
        {
            Start("");
            Task<string> address = child.StandardOutput.ReadLineAsync();
            Assert.True(address.Wait(60000) && address.Result == page + "index.html", "The setup page was not served.");
        }

        void Send(object message)
        {
            using (WebClient web = new WebClient()) web.UploadString(page + "post", serializer.Serialize(message));
        }

        Dictionary<string, object> Receive(Predicate<Dictionary<string, object>> wanted)
        {
            for (int i = 0; i < 300; i++)
            {
                Dictionary<string, object> found = answers.Find(wanted);
                if (found != null) return found;
                Thread.Sleep(200);
                using (WebClient web = new WebClient())
                    answers.AddRange(serializer.Deserialize<List<Dictionary<string, object>>>(web.DownloadString(page + "poll")));
            }
            throw new TimeoutException("The page got no such answer.");
        }

        [Fact]
        public void SelfTestInstallsAndUninstalls()
        {
            string dir = Path.Combine(temp, "self-test");
            Start("/selftest \"" + dir + "\"");
            string output = Finish();
            Assert.Contains("installer exit code: 0\nDRAMEVAN Recorder is installed.\nuninstaller exit code: 0\nself-test exit code: 0\n", output);
            Assert.Equal(0, child.ExitCode);
            Assert.False(File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe")) || File.Exists(Path.Combine(dir, "unins000.exe")));
        }

        [Fact]
        public void WrongArgumentCountIsRefused()
        {
            Start("/selftest");
            Assert.StartsWith("failed: Usage", Finish());
            Assert.Equal(1, child.ExitCode);
        }

        [Fact]
        public void WindowInstallsThenCloses()
        {
            OpenWindow();
            string dir = Path.Combine(scratch, "DRAMEVAN Recorder");
            Send(new { action = "install", dir, desktop = true });
            Dictionary<string, object> done = Receive(m => (string)m["type"] == "done");
            Assert.Equal(true, done["success"]);
            Assert.Equal("DRAMEVAN Recorder is installed.", done["text"]);
            List<int> percents = answers.FindAll(m => (string)m["type"] == "progress").ConvertAll(m => (int)m["percent"]);
            Assert.True(percents.Count > 2 && percents[0] < percents[percents.Count - 1]);
            for (int i = 1; i < percents.Count; i++) Assert.True(percents[i - 1] <= percents[i]);
            Assert.True(File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe")));
            Assert.True(File.Exists(Path.Combine(home, "Desktop", "DRAMEVAN Recorder.lnk")));
            Send(new { action = "close" });
            Assert.True(child.WaitForExit(60000));
            Assert.Equal(0, child.ExitCode);
            Assert.Empty(Directory.GetFileSystemEntries(temp));
        }

        [Fact]
        public void WindowRefusesRelativeFolder()
        {
            OpenWindow();
            Send(new { action = "install", dir = Path.Combine("Programs", "DRAMEVAN Recorder"), desktop = false });
            Assert.Equal("Choose a folder on a local drive.", Receive(m => (string)m["type"] == "error")["text"]);
        }

        [Fact]
        public void WindowCancelRemovesTheProgram()
        {
            OpenWindow();
            string dir = Path.Combine(scratch, "DRAMEVAN Recorder");
            Send(new { action = "install", dir, desktop = false });
            // Once the runtime is being placed, the program file is in place.
            Receive(m => ((string)m["text"]).Contains("runtime"));
            Send(new { action = "cancel" });
            Assert.Equal("Setup was cancelled.", Receive(m => (string)m["type"] == "done")["text"]);
            Assert.False(File.Exists(Path.Combine(dir, "DRAMEVAN Recorder.exe")));
        }
    }
}
