/*
 * Starts each download with the Desktop folder plus the suggested file name as the proposed path,
 * and still shows the save dialog; progress updates are ignored.
 */
using CefSharp;
using System;

namespace lanrilin.Browser
{
    public class MyDownLoadFile : IDownloadHandler
    {
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                    // The path is built by joining the Desktop path, a backslash and the suggested
                    // name.
                    callback.Continue(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + downloadItem.SuggestedFileName, showDialog: true);
                }
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            
        }

        /// <summary>
        /// Always returns false, whatever item is passed.
        /// </summary>
        public bool OnDownloadUpdated(DownloadItem downloadItem)
        {
           
            return false;
        }
    }
}
