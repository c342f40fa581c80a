// Stands in for WebView2's Windows Forms control, whose runtime is Windows-only. It renders
// nothing: it shows a line with the address where the stand-in core serves the page for a browser.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        readonly Label line = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
            Text = "This stands in for WebView2." };

        public WebView2() { Controls.Add(line); }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            await Task.Yield();
            // The port is a setting, so that runs side by side, such as tests, each have their own.
            string setting = Environment.GetEnvironmentVariable("WEBVIEW2_STANDIN_PORT");
            CoreWebView2 = new CoreWebView2(String.IsNullOrWhiteSpace(setting) ? 8790 : Int32.Parse(setting),
                action => BeginInvoke(action),
                address => line.Text = "This stands in for WebView2. Open the setup page in a browser: " + address);
        }
    }
}
