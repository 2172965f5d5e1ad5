/*
 * Wraps a Chromium browser on a popup form that loads a fixed start page and writes the page's
 * console output and script-posted messages to the normal log.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms;
using lanrilin.Browser;
using lanrilin.Controls;

namespace lanrilin
{
    public class BrowserPopup : BrowserBase
    {
        static string address = "https://www.baidu.com/";
        public BrowserPopup(Form form) : base(form, address)
        {
            browser.ConsoleMessage += DoConsoleMessage;
            browser.JavascriptMessageReceived += DoJavascriptMessage;
            browser.FrameLoadEnd += Browser_FrameLoadEnd;
            // The address is loaded after the log handlers are attached, so console messages from
            // the very first load are already caught.
            browser.Load(address);
        }

        void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
        }

        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Log line format: source [level] line => message.
            Log.WriterNormalLog(string.Format("{0} [{1}] {2} => {3}", e.Source, e.Level, e.Line, e.Message));
        }

        public static void DoJavascriptMessage(object sender, JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} => {1} {2}", e.Browser, e.Frame.Name, e.Message));
        }
    }
}
