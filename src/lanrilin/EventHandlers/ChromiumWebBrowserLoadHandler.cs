/*
 * Static CefSharp load-event handlers. Each one logs its event. The loading-state handler brings
 * the browser's parent panel to the front whenever loading stops. The load-error handler replaces
 * a failed main-frame page with an error page.
 */
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ChromiumWebBrowserLoadHandler
    {
        public static void DoLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("LoadingStateChanged => {0} IsLoading {1}", e.Browser.MainFrame.Url, e.IsLoading));
            // 页面加载完成后显示浏览器所在的面板（盖住启动画面的logo）
            var browser = sender as ChromiumWebBrowser;
            // This runs each time loading stops, including later navigations, so the panel is
            // re-docked and raised again each time.
            if (!e.IsLoading && browser != null)
            {
                // The event can arrive off the WinForms UI thread, and Dock and BringToFront are
                // control changes, so they are marshalled onto it.
                browser.InvokeOnUiThreadIfRequired(() =>
                {
                    if (browser.Parent != null)
                    {
                        browser.Parent.Dock = DockStyle.Fill;
                        browser.Parent.BringToFront();
                    }
                });
            }
        }

        public static void DoFrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            Log.WriterNormalLog(string.Format("FrameLoadStart => {0}", e.Url));
        }

        public static void DoFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Log.WriterNormalLog(string.Format("FrameLoadEnd => {0} [{1}]", e.Url, e.HttpStatusCode));
        }

        public static void DoLoadError(object sender, LoadErrorEventArgs e)
        {
            Log.WriterNormalLog(string.Format("LoadError => {0} [{1}] {2}", e.FailedUrl, (int)e.ErrorCode, e.ErrorText));
            // 取消的加载不显示错误页
            if (e.ErrorCode == CefErrorCode.Aborted || !e.Frame.IsMain)
            {
                // Failures in sub-frames return here as well, so only the main frame's page is
                // ever replaced.
                return;
            }
            // The detail line holds the error text, the numeric error code and the failed URL.
            e.Frame.LoadHtml(ChromiumRegisterResourceHandler.GetErrorPageHtml("页面加载失败", string.Format("{0} ({1}) {2}", e.ErrorText, (int)e.ErrorCode, e.FailedUrl)));
        }
    }
}
