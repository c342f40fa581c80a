// Stands in for WebView2's core, whose runtime is Windows-only. It renders nothing: it serves the
// page's folder on http://127.0.0.1:<port>/ for a browser, puts a script before the page's own that
// gives it window.chrome.webview, and carries the messages both ways over /post and /poll.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Empty in this stub, unlike the library's class, which has members such as CreateAsync.
    /// </summary>
    public class CoreWebView2Environment
    {
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) { WebMessageAsJson = json; }

        public string WebMessageAsJson { get; private set; }
    }

    public class CoreWebView2
    {
        const string Bridge = "<script>window.chrome = window.chrome || {}; chrome.webview = (() => { const listeners = [];" +
            " setInterval(() => fetch('/poll').then(r => r.json()).then(all => all.forEach(m => listeners.forEach(f => f({ data: m })))), 300);" +
            " return { postMessage: m => fetch('/post', { method: 'POST', body: JSON.stringify(m) })," +
            " addEventListener: (type, f) => { if (type === 'message') listeners.push(f); } }; })();</script>\n";

        readonly HttpListener listener = new HttpListener();
        readonly string prefix;
        readonly Action<Action> onWindowThread;
        readonly Action<string> showAddress;
        readonly List<string> outbox = new List<string>();
        string folder;

        // Fails, as the real core does without its runtime, when the port cannot be listened on.
        internal CoreWebView2(int port, Action<Action> onWindowThread, Action<string> showAddress)
        {
            this.onWindowThread = onWindowThread;
            this.showAddress = showAddress;
            prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>
        /// Unlike the library's Navigate, which loads the URI into the control, this one loads
        /// nothing. It keeps the page's folder for serving and reports the address.
        /// </summary>
        public void Navigate(string uri)
        {
            string page = new Uri(uri).LocalPath;
            folder = Path.GetDirectoryName(page);
            string address = prefix + Uri.EscapeDataString(Path.GetFileName(page));
            Console.WriteLine(address);
            showAddress(address);
        }

        /// <summary>
        /// Messages wait here until the page next fetches /poll, which the injected script does
        /// every 300 ms. The library hands them to the page directly.
        /// </summary>
        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            lock (outbox) outbox.Add(webMessageAsJson);
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body;
                try { body = Answer(context.Request, context.Response); }
                catch (Exception ex) { context.Response.StatusCode = 500; body = Encoding.UTF8.GetBytes(ex.Message); }
                try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); }
                catch (Exception) { }
            }
        }

        byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/post" && request.HttpMethod == "POST")
            {
                string json;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) json = reader.ReadToEnd();
                onWindowThread(() =>
                {
                    EventHandler<CoreWebView2WebMessageReceivedEventArgs> handler = WebMessageReceived;
                    if (handler != null) handler(this, new CoreWebView2WebMessageReceivedEventArgs(json));
                });
                return new byte[0];
            }
            if (path == "/poll")
            {
                response.ContentType = "application/json";
                lock (outbox)
                {
                    string all = "[" + String.Join(",", outbox) + "]";
                    outbox.Clear();
                    return Encoding.UTF8.GetBytes(all);
                }
            }
            // Only files inside the page's folder are served.
            string file = folder == null ? null : Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/')));
            if (file == null || !file.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
            {
                response.StatusCode = 404;
                return new byte[0];
            }
            if (!file.EndsWith(".html", StringComparison.OrdinalIgnoreCase)) return File.ReadAllBytes(file);
            response.ContentType = "text/html; charset=utf-8";
            string html = File.ReadAllText(file, Encoding.UTF8);
            int script = html.IndexOf("<script", StringComparison.OrdinalIgnoreCase);
            return Encoding.UTF8.GetBytes(script < 0 ? Bridge + html : html.Insert(script, Bridge));
        }
    }
}
