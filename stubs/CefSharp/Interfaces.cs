// Stand-in for CefSharp's browser, frame and request interfaces, as far as the program uses them.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }

        /// <summary>
        /// No DevTools here: writes "[cef-devtools] address" to Console.Out.
        /// </summary>
        void ShowDevTools();

        /// <summary>
        /// Ends the browser: IsBrowserInitialized turns false and the form that hosts it closes.
        /// </summary>
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
        string Name { get; }
        bool IsMain { get; }
        string Url { get; }

        /// <summary>
        /// Writes "[cef] address script" to Console.Out; no result (no JavaScript engine).
        /// </summary>
        Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null);

        /// <summary>
        /// Shows html in the frame: it becomes the browser's Html.
        /// </summary>
        void LoadHtml(string html);
    }

    public interface IRequest
    {
        string Url { get; }
    }
}
