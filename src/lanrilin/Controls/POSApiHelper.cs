/*
 * Uploads files to the POS server's upload endpoint, sending the user's Sysuid as a form field. It
 * can upload a day's log file or the SQLite database file. A path that does not exist is skipped
 * without error.
 */
using POS.Core.Model;
using System;
using System.IO;
using System.Data;
using System.Collections.Specialized;
using helper;

namespace lanrilin.Controls
{
    class POSApiHelper
    {
        /// <summary>
        /// Built once, when the class is first used, from the POSURL configured at that moment.
        /// </summary>
        private static string url = string.Format("{0}/upload/uploadFile", App.Config.POSURL);

        public static string UpLoadLogFile(string filename = "")
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(filename))
                filename = DateTime.Today.ToString("yyyyMMdd") + ".log";
            string filepath = Log.LogDirectory + filename;
            // The server reply is only written to the console; the returned string stays empty.
            UpLoadFile(filepath);
            return result;
        }

        public static void UpLoadDatadbFile()
        {
            UpLoadFile(SQLiteHelper.FullPath);
        }

        /// <summary>
        /// 回传文件
        /// </summary>
        /// <param name="filepath"></param>
        public static void UpLoadFile(string filepath)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("sysUid", UserHelper.userinfo.Sysuid);
                    Console.WriteLine(HttpHelper.HttpUploadFile(url, new string[] { filepath }, nvc));
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog("日志回传异常--->" + ex.Message);
                    // The failure is logged and then rethrown, so the caller still sees it.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获取海报播放列表
        /// </summary>
        /// <returns></returns>
        public static DataTable getPosterList()
        {
            return new DataTable();
        }
    }
}
