using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace EldeDor
{
    /// <summary>
    /// The setup window: setup-ui/index.html in WebView2, which asks for each job by message and
    /// is answered by message.
    /// </summary>
    internal sealed class SetupForm : Form
    {
        readonly Payload payload;
        readonly WebView2 view = new WebView2 { Dock = DockStyle.Fill };
        readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        CancellationTokenSource cancel;
        string installed;
        bool closeAfterInstall;

        internal SetupForm(Payload payload)
        {
            this.payload = payload;
            Text = "DRAMEVAN Recorder Setup";
            ClientSize = new Size(720, 620);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(view);
            Load += OnLoad;
        }

        async void OnLoad(object sender, EventArgs e)
        {
            try
            {
                await view.EnsureCoreWebView2Async(null);
                view.CoreWebView2.WebMessageReceived += OnMessage;
                view.CoreWebView2.Navigate(new Uri(payload.Page).AbsoluteUri);
            }
            catch (Exception ex)
            {
                // Without a WebView2 runtime the page cannot be shown, so the plain installer is
                // offered in its place.
                Hide();
                Program.PlainFallback(payload, ex.Message);
                Close();
            }
        }

        void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Dictionary<string, object> message = serializer.Deserialize<Dictionary<string, object>>(e.WebMessageAsJson);
            string action = message["action"] as string;
            if (action == "browse")
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = message["dir"] as string })
                    if (dialog.ShowDialog(this) == DialogResult.OK) Post(new { type = "dir", dir = dialog.SelectedPath });
            }
            // A second install while one runs is ignored, as is a cancel with none running.
            else if (action == "install" && cancel == null) Install(message["dir"] as string, true.Equals(message["desktop"]));
            else if (action == "cancel" && cancel != null) cancel.Cancel();
            else if (action == "open" && installed != null)
            {
                Process.Start(new ProcessStartInfo(Path.Combine(installed, "DRAMEVAN Recorder.exe"))
                { UseShellExecute = false, WorkingDirectory = installed });
                Close();
            }
            else if (action == "close") Close();
        }

        void Install(string requested, bool desktop)
        {
            string dir;
            try { dir = InstallRunner.ValidateDirectory(requested); }
            catch (ArgumentException ex) { Post(new { type = "error", text = ex.Message }); return; }
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            // The installer is waited for on a worker thread so that the window stays responsive;
            // its answers reach the page through the window's thread.
            new Thread(() =>
            {
                InstallResult result = new InstallRunner(payload).Run(dir, desktop, false, token,
                    (percent, text) => BeginInvoke((Action)(() => Post(new { type = "progress", percent, text }))));
                BeginInvoke((Action)(() =>
                {
                    Post(new { type = "done", success = result.Success, text = result.Sentence });
                    installed = result.Success ? dir : null;
                    cancel = null;
                    if (closeAfterInstall) Close();
                }));
            }) { IsBackground = true }.Start();
        }

        void Post(object answer)
        {
            view.CoreWebView2.PostWebMessageAsJson(serializer.Serialize(answer));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing during an install cancels it, and the window closes once the installer's
            // work has been undone.
            if (cancel != null)
            {
                closeAfterInstall = true;
                cancel.Cancel();
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }
    }
}
