/*
 * Builds the main sales-screen browser: it loads the start page, routes console, load and error
 * events to the shared handler classes, exposes two native objects to page script and installs a
 * download handler. Reload resets login state through UserHelper before the page is fetched again.
 */
using System;
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms;
using lanrilin.Browser;
using lanrilin.Controls;
using lanrilin.EventHandlers;

namespace lanrilin
{
    public class BrowserShow : BrowserBase
    {
        /// <summary>
        /// Static, so the random query suffix is fixed for one process run and shared by every
        /// instance, but differs between launches.
        /// </summary>
        static string address = "https://www.posvendor.example/index.html?" + Guid.NewGuid().ToString("N");
        public BrowserShow(Form form) : base(form, address)
        {
            browser.ConsoleMessage += ChromiumWebBrowserMessageHandler.DoConsoleMessage;
            browser.JavascriptMessageReceived += ChromiumWebBrowserMessageHandler.DoJavascriptMessage;
            browser.LoadingStateChanged += ChromiumWebBrowserLoadHandler.DoLoadingStateChanged;
            browser.LoadError += ChromiumWebBrowserLoadHandler.DoLoadError;
            browser.FrameLoadStart += ChromiumWebBrowserLoadHandler.DoFrameLoadStart;
            browser.FrameLoadEnd += ChromiumWebBrowserLoadHandler.DoFrameLoadEnd;

            // The third argument false registers Notify as a synchronous binding; sqlitePlugin
            // below is registered async, so its methods return promises to page script.
            browser.JavascriptObjectRepository.Register("external", new Notify(), false, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("sqlitePlugin", new SQLitePlugin(), true, CefSharp.BindingOptions.DefaultBinder);

            browser.DownloadHandler = new lanrilin.Browser.DownloadHandler();
        }

        public void Reload() {
            // Runs before browser.Reload so the login state is already reset when the page script
            // starts again.
            UserHelper.BeforeLogin();
            browser.Reload();
        }
    }
}
