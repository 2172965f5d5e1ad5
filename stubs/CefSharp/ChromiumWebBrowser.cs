// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a plain WinForms control with no rendering and no
// JavaScript engine.
// - Every script it is asked to run is written to Console.Out as one line: "[cef] <Address> <script>".
// - Loading: once the handle exists (and on each Load/Reload) the address is read through ResourceLoader on
//   the control's UI thread, raising LoadingStateChanged(true), FrameLoadStart, then FrameLoadEnd or LoadError,
//   then LoadingStateChanged(false). What was shown is kept in Html (the body, or what LoadHtml gave).
// - StartDownload(url) hands the address to DownloadHandler (see Download.cs).
// - Closing: CloseBrowser or Dispose of a browser still inside a form closes that top-level form on its UI thread,
//   as Chromium's default close does (no life-span handler); a form already closed or closing is left alone.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.SchemeHandler;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly CefBrowser browser;
        private bool created;

        public ChromiumWebBrowser()
        {
            browser = new CefBrowser(this);
        }

        public ChromiumWebBrowser(string address) : this()
        {
            Address = address;
        }

#pragma warning disable CS0067 // never raised: no page runs here
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;
#pragma warning restore CS0067
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public string Address { get; private set; }

        /// <summary>
        /// The text of the last page shown: the loaded body (UTF-8), or what a frame's LoadHtml gave; null after a failed load.
        /// </summary>
        public string Html { get; internal set; }

        public bool IsBrowserInitialized { get; private set; }

        public bool ActivateBrowserOnCreation { get; set; }

        public BrowserSettings BrowserSettings { get; set; }

        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IDownloadHandler DownloadHandler { get; set; }

        public IBrowser GetBrowser()
        {
            return browser;
        }

        public void Load(string url)
        {
            Address = url;
            if (IsBrowserInitialized)
            {
                BeginInvoke((Action)(() => LoadAddress(url)));
            }
        }

        public void Reload()
        {
            Load(Address);
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            // Only records the script. The timeout is ignored, and the task is already complete
            // with Success false, whereas CefSharp runs the script in the page and returns its
            // result.
            WriteScript(script);
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "no JavaScript engine" });
        }

        public void ExecuteScriptAsync(string script)
        {
            WriteScript(script);
        }

        public void StartDownload(string url)
        {
            IDownloadHandler handler = DownloadHandler;
            // The address is read synchronously on the calling thread, and the item is reported
            // once, already complete. CefSharp downloads in the background and calls
            // OnDownloadUpdated repeatedly as bytes arrive.
            Response response = ResourceLoader.Fetch(browser, browser.MainFrame, url);
            if (handler == null || response.ErrorCode != CefErrorCode.None)
            {
                return;
            }
            var item = new DownloadItem
            {
                Url = url,
                SuggestedFileName = Path.GetFileName(url.Split('?')[0]),
                MimeType = response.MimeType,
                TotalBytes = response.Data.Length
            };
            var callback = new DownloadCallback();
            handler.OnBeforeDownload(this, browser, item, callback);
            if (callback.DownloadPath == null)
            {
                return;
            }
            item.FullPath = Path.GetFullPath(callback.DownloadPath);
            Directory.CreateDirectory(Path.GetDirectoryName(item.FullPath));
            File.WriteAllBytes(item.FullPath, response.Data);
            item.ReceivedBytes = response.Data.Length;
            item.IsComplete = true;
            handler.OnDownloadUpdated(this, browser, item, callback);
        }

        internal void WriteScript(string script)
        {
            Console.Out.WriteLine("[cef] " + Address + " " + (script ?? "").Replace('\r', ' ').Replace('\n', ' '));
        }

        internal void Close()
        {
            bool open = IsBrowserInitialized;
            IsBrowserInitialized = false;
            var form = TopLevelControl as Form;
            if (open && form != null && form.IsHandleCreated && !form.IsDisposed && !form.Disposing)
            {
                form.BeginInvoke((Action)(() =>
                {
                    if (!form.IsDisposed && form.Visible)
                    {
                        form.Close();
                    }
                }));
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (created)
            {
                return;
            }
            created = true;
            IsBrowserInitialized = true;
            string url = Address;
            BeginInvoke((Action)(() => LoadAddress(url)));
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        private void LoadAddress(string url)
        {
            if (!IsBrowserInitialized || string.IsNullOrEmpty(url))
            {
                return;
            }
            CefFrame frame = browser.Frame;
            frame.Url = url;
            Html = null;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(browser, true));
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(browser, frame, url));
            Response response = ResourceLoader.Fetch(browser, frame, url);
            if (response.ErrorCode == CefErrorCode.None)
            {
                Html = Encoding.UTF8.GetString(response.Data);
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(browser, frame, url, response.StatusCode));
            }
            else
            {
                LoadError?.Invoke(this, new LoadErrorEventArgs(browser, frame, response.ErrorCode, response.ErrorText, url));
            }
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(browser, false));
        }
    }

    internal class CefBrowser : IBrowser
    {
        private readonly ChromiumWebBrowser control;

        public CefBrowser(ChromiumWebBrowser control)
        {
            this.control = control;
            Frame = new CefFrame(control);
        }

        public CefFrame Frame { get; }

        public IFrame MainFrame
        {
            get { return Frame; }
        }

        public void ShowDevTools()
        {
            Console.Out.WriteLine("[cef-devtools] " + control.Address);
        }

        public void CloseBrowser(bool forceClose)
        {
            // forceClose is ignored.
            control.Close();
        }
    }

    internal class CefFrame : IFrame
    {
        private readonly ChromiumWebBrowser control;

        public CefFrame(ChromiumWebBrowser control)
        {
            this.control = control;
        }

        public string Name
        {
            get { return ""; }
        }

        public bool IsMain
        {
            get { return true; }
        }

        public string Url { get; set; }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            return control.EvaluateScriptAsync(script, timeout);
        }

        public void LoadHtml(string html)
        {
            // Only replaces Html: no load events are raised and Address and Url stay as they were,
            // unlike CefSharp, whose LoadHtml navigates the frame to the given markup.
            control.Html = html;
        }
    }
}
