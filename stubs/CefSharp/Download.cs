// Stand-in for CefSharp's download interfaces. ChromiumWebBrowser.StartDownload(url) reads the address
// as a load would, asks DownloadHandler.OnBeforeDownload where to save it, writes the file at the path
// given to Continue (no dialog), then reports the finished item through OnDownloadUpdated.
using System;

namespace CefSharp
{
    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);

        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string MimeType { get; set; }
        public string FullPath { get; set; }
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }

        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback
    {
    }

    internal class DownloadCallback : IBeforeDownloadCallback, IDownloadItemCallback
    {
        /// <summary>
        /// Where Continue asked the file to go; null when the download was not continued.
        /// </summary>
        public string DownloadPath;

        public bool IsDisposed { get; private set; }

        public void Continue(string downloadPath, bool showDialog)
        {
            DownloadPath = downloadPath;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
