// Stand-in for Microsoft.Web.WebView2 (Core and WinForms): pages come only from the host's WebResourceRequested handler; no JavaScript runs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All }

    /// <summary>
    /// Creation always succeeds: there is no browser runtime to look for.
    /// </summary>
    public class CoreWebView2Environment
    {
        public string BrowserExecutableFolder { get; private set; }
        public string UserDataFolder { get; private set; }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            return Task.FromResult(new CoreWebView2Environment { BrowserExecutableFolder = browserExecutableFolder, UserDataFolder = userDataFolder });
        }

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
        {
            return new CoreWebView2WebResourceResponse { Content = content, StatusCode = statusCode, ReasonPhrase = reasonPhrase, Headers = headers };
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsScriptEnabled { get; set; } = true;
        public bool AreHostObjectsAllowed { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; }
        public string Method { get; internal set; } = "GET";
    }

    public class CoreWebView2WebResourceResponse
    {
        public Stream Content { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Headers { get; set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        readonly string Message;
        internal CoreWebView2WebMessageReceivedEventArgs(string message) { Message = message; }
        public string TryGetWebMessageAsString() => Message;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
        public int HttpStatusCode { get; internal set; }
    }

    /// <summary>
    /// Navigation asks the WebResourceRequested handlers for the page (only URIs matching a filter
    /// are asked: there is no network) and keeps its text in DocumentText. Messages posted to the
    /// page are kept in PostedMessages; DeliverWebMessage plays a message sent by the page.
    /// </summary>
    public class CoreWebView2
    {
        readonly Microsoft.Web.WebView2.WinForms.WebView2 Owner;
        readonly List<Regex> Filters = new List<Regex>();
        public readonly List<string> PostedMessages = new List<string>();

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; } = "about:blank";
        public string DocumentText { get; private set; } = "";

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        internal CoreWebView2(Microsoft.Web.WebView2.WinForms.WebView2 owner, CoreWebView2Environment env)
        {
            Owner = owner;
            Environment = env;
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context)
        {
            Filters.Add(new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Calls the WebResourceRequested handlers and raises NavigationCompleted before returning,
        /// unlike WebView2, which raises its events later on the UI thread. A URI that no filter
        /// matches is never fetched from the network here: it completes with status 0 and IsSuccess
        /// false.
        /// </summary>
        public void Navigate(string uri)
        {
            Source = uri;
            var args = new CoreWebView2WebResourceRequestedEventArgs { Request = new CoreWebView2WebResourceRequest { Uri = uri } };
            if (Filters.Exists(f => f.IsMatch(uri)))
                WebResourceRequested?.Invoke(this, args);
            var resp = args.Response;
            DocumentText = "";
            if (resp?.Content != null)
                using (var reader = new StreamReader(resp.Content))
                    DocumentText = reader.ReadToEnd();
            int status = resp?.StatusCode ?? 0;
            Owner.RaiseNavigationCompleted(new CoreWebView2NavigationCompletedEventArgs { IsSuccess = status >= 200 && status < 300, HttpStatusCode = status });
        }

        /// <summary>
        /// The string is only added to PostedMessages and no page receives it, unlike WebView2,
        /// which raises the page's message event.
        /// </summary>
        public void PostWebMessageAsString(string webMessageAsString)
        {
            PostedMessages.Add(webMessageAsString);
        }

        /// <summary>
        /// Delivers a message as if the page had sent it with postMessage.
        /// </summary>
        public void DeliverWebMessage(string message)
        {
            Owner.RaiseWebMessageReceived(new CoreWebView2WebMessageReceivedEventArgs(message));
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    /// <summary>
    /// The control: shows the current address and the fetched page text instead of rendering it.
    /// </summary>
    public class WebView2 : Control, ISupportInitialize
    {
        Uri SourceUri;

        public CoreWebView2 CoreWebView2 { get; private set; }
        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; } = Color.White;
        /// <summary>
        /// Only stored. OnPaint never scales by it, unlike WebView2, which zooms the page.
        /// </summary>
        public double ZoomFactor { get; set; } = 1;

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Creates CoreWebView2 at once and returns a completed task. It ignores
        /// CreationProperties, unlike WebView2, which builds its environment from them when no
        /// environment is passed.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(this, environment ?? new CoreWebView2Environment());
                if (SourceUri != null) CoreWebView2.Navigate(SourceUri.ToString());
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Setting it navigates once CoreWebView2 exists.
        /// </summary>
        public Uri Source
        {
            get => SourceUri;
            // Before CoreWebView2 exists, the value is only stored, unlike the WebView2 control,
            // where setting Source starts initialization itself.
            set
            {
                SourceUri = value;
                if (CoreWebView2 != null && value != null) CoreWebView2.Navigate(value.ToString());
            }
        }

        internal void RaiseWebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e) => WebMessageReceived?.Invoke(this, e);

        internal void RaiseNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
        {
            Invalidate();
            NavigationCompleted?.Invoke(this, e);
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(DefaultBackgroundColor);
            TextRenderer.DrawText(e.Graphics, SourceUri + "\r\n\r\n" + CoreWebView2?.DocumentText, Font,
                ClientRectangle, Color.Black, TextFormatFlags.WordBreak);
            base.OnPaint(e);
        }
    }
}
