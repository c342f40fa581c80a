/*
 * Checks InstallRunner's folder rules and its command-line quoting, LogProgress's reading of a
 * growing installer log, and that Payload.Extract offers the folder of an earlier install found
 * under the per-user uninstall key. The tests call these types directly, without starting
 * EldeDor.exe. The only state they share is that registry key, which the last test creates and
 * then deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Xunit;

// Tests that touch the registry or start EldeDor.exe must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeDor.Tests
{
    public sealed class RuleTests
    {
        [Fact]
        public void ValidateDirectoryRefusesQuotesRelativePathsAndRoots()
        {
            string temp = Path.GetTempPath();
            // The three refused cases are a quote inside the name, a path that is not rooted, and
            // the bare root of the drive that holds the temp folder.
            string[] refused = { Path.Combine(temp, "a\"b"), Path.Combine("relative", "folder"), Path.GetPathRoot(temp) };
            foreach (string dir in refused) Assert.Throws<ArgumentException>(() => InstallRunner.ValidateDirectory(dir));
            string folder = Path.Combine(temp, "DRAMEVAN Recorder");
            // A trailing separator is accepted and dropped, so the folder comes back without it.
            Assert.Equal(folder, InstallRunner.ValidateDirectory(folder + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void QuoteEscapesInnerQuotesAndTrailingBackslashes()
        {
            // The input x\"y comes back as "x\\\"y": the backslash before the quote is doubled,
            // the quote is escaped, and the whole is wrapped in quotes.
            Assert.Equal(@"""x\\\""y""", InstallRunner.Quote(@"x\""y"));
            // A trailing backslash is doubled, so that it cannot escape the closing quote that
            // follows it.
            Assert.Equal(@"""C:\a\\""", InstallRunner.Quote(@"C:\a\"));
        }

        [Fact]
        public void LogProgressTakesWholeLinesAndNeverFalls()
        {
            string log = Path.GetTempFileName();
            List<string> reported = new List<string>();
            Action<int, string> progress = (percent, text) => reported.Add(percent + " " + text);
            LogProgress bar = new LogProgress(1);
            try
            {
                File.WriteAllText(log, "2024-01-02 03:04:05.123 Installing the file: C:\\p\\a.exe\n" +
                    "2024-01-02 03:04:05.200 Installing the file: C:\\p\\b.exe\n2024-01-02 03:04:05.300 Installing the fi");
                bar.Poll(log, progress, false);
                // The last whole line is b.exe. The third line is cut off mid-word, so it is not
                // taken yet.
                Assert.Equal("Last log message: Installing the file: C:\\p\\b.exe", bar.LastSentence);
                File.AppendAllText(log, "le: C:\\p\\runtime\\c.py\n2024-01-02 03:04:06.000 Creating shortcut: C:\\d.lnk\n" +
                    "2024-01-02 03:04:06.100 Installing the file: C:\\p\\e.exe");
                bar.Poll(log, progress, false);
                bar.Poll(log, progress, true);
                // The percentages never fall. After 97 for the shortcut, the later program file
                // stays at 97 rather than going back to the 94 that program files got before.
                Assert.Equal(new[] { "94 Placing the program and its window.", "97 Creating Start-menu and desktop shortcuts.",
                    "97 Placing the program and its window." }, reported);
            }
            finally { File.Delete(log); }
        }

        [Fact]
        public void ExtractSuggestsTheRegisteredInstallLocation()
        {
            // The same per-user uninstall key that the installer writes. The value is stored with
            // a trailing separator, and DefaultDir is expected without one.
            const string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A7C1E9D4-5B2F-4E3A-9C61-2F4D8A0B7E15}_is1";
            string location = Path.Combine(Path.GetTempPath(), "Earlier DRAMEVAN Recorder");
            using (RegistryKey install = Registry.CurrentUser.CreateSubKey(key))
                install.SetValue("InstallLocation", location + Path.DirectorySeparatorChar);
            Payload payload = new Payload();
            try
            {
                payload.Extract();
                Assert.Equal(location, payload.DefaultDir);
                // The location must also appear, JSON-encoded in the form the serializer writes
                // it, in the setup-data.js that the page loads from under the payload's root.
                Assert.Contains(new JavaScriptSerializer().Serialize(location),
                    File.ReadAllText(Path.Combine(payload.Root, "setup-ui", "setup-data.js")));
            }
            finally
            {
                // Removing the key even when an assert fails keeps this location from being
                // offered by a later run.
                Registry.CurrentUser.DeleteSubKeyTree(key);
                payload.Cleanup();
            }
        }
    }
}
