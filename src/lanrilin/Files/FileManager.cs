/*
 * Downloads advert files into Configs.CacheDir and poster images into Configs.FileDir. Each local
 * file is named after the last segment of its URL, and a file that already exists is skipped.
 * CreateHtmlFile writes a player page beside each advert file, relying on the same naming that
 * DownLoad and IsFileExist use. Downloads go through a .tmp file first, so a failure leaves the
 * previous file in place and never a partial one.
 */
using POS.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using lanrilin.Controls;
using lanrilin.EventHandlers;

namespace lanrilin.Files
{
    /// <summary>
    /// 广告和海报文件的下载
    /// </summary>
    public class FileManager
    {
        public static FileManager Instance { get; } = new FileManager();

        private FileManager()
        {
        }

        /// <summary>
        /// 下载广告文件到缓存目录,已存在的不再下载
        /// </summary>
        public void DownLoads(List<ADItem> ads)
        {
            if (ads == null)
                return;
            foreach (var ad in ads)
            {
                DownLoad(ad.Url, Configs.CacheDir);
            }
        }

        /// <summary>
        /// 下载海报图片到广告目录,已存在的不再下载
        /// </summary>
        public void DownLoads(List<Poster> posters)
        {
            if (posters == null)
                return;
            foreach (var poster in posters)
            {
                DownLoad(poster.remoteImg, Configs.FileDir);
            }
        }

        /// <summary>
        /// 为每个广告在其文件旁生成播放页面
        /// </summary>
        public void CreateHtmlFile(List<ADItem> ads)
        {
            if (ads == null)
                return;
            foreach (var ad in ads)
            {
                if (string.IsNullOrEmpty(ad.Url) || ad.html == null)
                    continue;
                try
                {
                    string file = GetFileName(ad.Url);
                    string div = ad.html.Replace("{picture_path}", file).Replace("{comments}", ad.Comments);
                    string path = Path.Combine(Configs.CacheDir, file);
                    File.WriteAllText(path.Remove(path.LastIndexOf(".")) + ".html", ChromiumRegisterResourceHandler.GetAdvertPageHtml(div));
                }
                catch (Exception ex)
                {
                    // A failure on one advert is logged and the loop goes on with the next one.
                    Log.WriterExceptionLog(ex.Message);
                }
            }
        }

        public bool IsFileExist(ADItem ad)
        {
            // Uses the same cache path that DownLoads writes to, so a true result means that
            // advert was downloaded earlier.
            return !string.IsNullOrEmpty(ad.Url) && File.Exists(Path.Combine(Configs.CacheDir, GetFileName(ad.Url)));
        }

        /// <summary>
        /// 下载文件,先写到临时文件,成功后替换目标文件
        /// </summary>
        public static EDownLoadState DownloadFile(string url, string destination)
        {
            string temp = destination + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, temp);
                }
                // File.Move fails when the target exists, so the old file is deleted first.
                if (File.Exists(destination))
                    File.Delete(destination);
                File.Move(temp, destination);
                return EDownLoadState.Success;
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("下载" + url + "失败:" + ex.Message);
                // The partial temporary file is removed, and the failure is reported as a return
                // value rather than an exception.
                if (File.Exists(temp))
                    File.Delete(temp);
                return EDownLoadState.Failed;
            }
        }

        private static void DownLoad(string url, string dir)
        {
            if (string.IsNullOrEmpty(url))
                return;
            string destination = Path.Combine(dir, GetFileName(url));
            // Only existence is checked, so a file already on disk is kept even if the remote one
            // has changed.
            if (!File.Exists(destination))
                DownloadFile(url, destination);
        }

        private static string GetFileName(string url)
        {
            // Everything after the last '/'; a URL with no '/' is returned whole, since
            // LastIndexOf gives -1 and nothing is removed.
            return url.Remove(0, url.LastIndexOf("/") + 1);
        }
    }
}
