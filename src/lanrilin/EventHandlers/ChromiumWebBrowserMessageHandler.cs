/*
 * Writes Chromium console output and JavaScript messages to the normal log, one line per event.
 */
using CefSharp;
using System;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ChromiumWebBrowserMessageHandler
    {
        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Lines look like source [level] line => message.
            Log.WriterNormalLog(string.Format("{0} [{1}] {2} => {3}", e.Source, e.Level, e.Line, e.Message));
        }

        public static void DoJavascriptMessage(object sender, JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} => Action => {1}", e.Browser, e.Message));
        }
    }
}
