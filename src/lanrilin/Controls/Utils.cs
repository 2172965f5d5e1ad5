/*
 * Static helpers for the POS client: DES string encryption with a fixed key, HTTP checks and
 * requests built on HttpWebRequest, and a comma-separated list of installed printers. They also
 * map DataTable rows onto objects by reflection. SendPost reads UserHelper.userinfo to attach an
 * access token and turns every failure into an error reply, while HttpPost and HttpGet let
 * exceptions reach the caller. The DataTable mappers match columns to public property names and
 * are what UserHelper uses to build its static lists.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Net;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

namespace lanrilin.Controls
{
    class Utils
    {
        /// <summary>
        /// Shared by Encrypt and Decrypt. Its Unicode bytes serve as both the DES key and the IV,
        /// so both directions must use the same value.
        /// </summary>
        private static String encryptKey = "XXXX";
        /// <summary>
        /// Encrypts the UTF-16 bytes of str and returns the ciphertext as Base64; Decrypt reverses
        /// this step for step.
        /// </summary>
        public static string Encrypt(string str)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = Encoding.Unicode.GetBytes(str);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, key), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            // FlushFinalBlock writes the padded last block; without it ms would lack the tail of
            // the ciphertext.
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
        public static string Decrypt(string str)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            // Input must be Base64 text from Encrypt. Other text throws a FormatException here, or
            // a CryptographicException when the padding does not check out.
            byte[] data = Convert.FromBase64String(str);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, key), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();
            // The plaintext bytes are read back as UTF-16, matching how Encrypt encoded them.
            return Encoding.Unicode.GetString(ms.ToArray());
        }

        /**
        * 判断 URL页面是否存在
        * param url  判断的URL(网络完整路径)
        * return
        */
        public static bool UrlIsExist(string url)
        {
            // Reports whether a URL answers a HEAD request. Offline or unparsable input gives
            // false and a 200 gives true. Any other status that raises no exception leaves the
            // result false.
            if (!NetworkConnection.IsConnected)    return false;

            Uri uri = null;
            try
            {
                uri = new Uri(url);
            }
            catch
            {
                return false;
            }
            bool result = false;

            // Unlike HttpFileExist, no timeout is set, so the request's default applies.
            var webRequest = WebRequest.Create(uri) as HttpWebRequest;
            webRequest.Method = "HEAD";

            try
            {
                using var httpWebResponse = webRequest.GetResponse() as HttpWebResponse;
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    result = true;
                }
            }
            catch (WebException ex)
            {
                // Error replies count as existing except 404, so a 500 or 403 gives true. With no
                // HTTP response, as on a timeout or name lookup failure, the cast yields null and
                // the access throws. The result then falls back to whether the status is Success,
                // which is false in those cases.
                try
                {
                    result = !((ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound);
                }
                catch
                {
                    result = ex.Status == WebExceptionStatus.Success;
                }
            }
            return result;
        }

        /// <summary>
        /// Like UrlIsExist but with a one-second timeout and a stricter rule: only a 200 counts.
        /// Any exception, a 404 or otherwise, is logged and gives false.
        /// </summary>
        internal static bool HttpFileExist(string fileUrl)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.CreateDefault(new Uri(fileUrl));
                req.Method = "HEAD";
                req.Timeout = 1000;
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    return resp.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns installed printer names joined by commas, e.g. "A,B". With no printers, or a
        /// failure before the first name, the result is an empty string; a failure midway keeps the
        /// names read so far.
        /// </summary>
        public static string getPrinters()
        {
            List<string> printers = new List<string>();
            try
            {
                foreach (String strPrintName in PrinterSettings.InstalledPrinters)
                {
                    printers.Add(strPrintName);
                }
            }
            catch(Exception e)
            {
                Log.WriterExceptionLog(e.Message);
            }
            return string.Join(",", printers.ToArray());
        }

        /// <summary>
        /// Posts body as UTF-8 JSON and reads the reply as UTF-8. Unlike SendPost it adds no token
        /// and lets network and HTTP errors throw.
        /// </summary>
        public static string HttpPost(String url, String body)
        {
            // This sets the process-wide ServicePointManager default, so it also affects service
            // points created afterwards.
            System.Net.ServicePointManager.Expect100Continue = false;  //WebClient postData时提示本地错误信息, 远程服务器返回错误: (417) 期望失败 .net4.0
            Encoding encoding = Encoding.UTF8;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "text/html, application/xhtml+xml, */*";
            httpWebRequest.ContentType = "application/json";
            byte[] buffer = encoding.GetBytes(body);
            httpWebRequest.ContentLength = buffer.Length;
            httpWebRequest.GetRequestStream().Write(buffer, 0, buffer.Length);
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Performs a GET and decodes the reply as GBK whatever charset the server declares; errors
        /// propagate to the caller.
        /// </summary>
        public static string HttpGet(String url)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "GET";
            httpWebRequest.Accept = "text/html, application/xhtml+xml, */*";
            httpWebRequest.ContentType = "application/json";            
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("gbk")))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Posts jsonData as UTF-8, with the user's access token in the Authorization header when
        /// one exists. It never throws: any failure returns an object-like string with code "-1"
        /// and the exception message, so callers must check code.
        /// </summary>
        public static string SendPost(string url, string jsonData)
        {
            // The URL and the full payload are written to the normal log on every call.
            Log.WriterNormalLog(url +":"+ jsonData);
            Encoding encoding = Encoding.UTF8;
            string result = "{code:\"-1\",msg:\"Error\"}";
            try
            {
                //创建Web访问对象
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(url);
                 //把用户传过来的数据转成“UTF-8”的字节流
                wReq.Method = "POST";
                if (UserHelper.userinfo != null && !String.IsNullOrEmpty(UserHelper.userinfo.Accesstoken))
                    wReq.Headers.Add("Authorization", UserHelper.userinfo.Accesstoken);
                wReq.ServicePoint.Expect100Continue = false;
                wReq.ContentType = "application/json";
                byte[] buf = encoding.GetBytes(jsonData);
                wReq.ContentLength = buf.Length;
                wReq.GetRequestStream().Write(buf, 0, buf.Length);
                HttpWebResponse MyResp = (HttpWebResponse)wReq.GetResponse();
                using (Stream stream = MyResp.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, encoding))
                    {
                        result = reader.ReadToEnd();
                        reader.Close();
                    }
                    stream.Close();
                }
                MyResp.Close();
                MyResp = null;
                wReq = null;
            }
            catch (Exception ex)
            {
                // JsonConvert.ToString quotes and escapes the message, so a message containing a
                // quote still forms one string literal.
                result = "{code:\"-1\",msg:" + JsonConvert.ToString(ex.Message) + "}";
                Console.WriteLine("发送POST请求出现异常：" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Maps only the first row of dt onto a new T by matching column names to public
        /// properties; a null or empty table returns default(T), which is null for classes.
        /// Read-only properties and DBNull cells are skipped, leaving those properties at their
        /// initial values. Values are assigned as stored, so a column type that does not fit the
        /// property throws, and the catch rethrows it unchanged.
        /// </summary>
        public static T DataTableToModel<T>(DataTable dt) where T : new()
        {
            try
            {
                if (dt == null || dt.Rows.Count == 0) //传入的table为空返回null
                {
                    return default(T);
                }
                T t = new T();
                DataRow dr = dt.Rows[0];
                DataColumnCollection drs = dt.Columns;
                PropertyInfo[] properties = t.GetType().GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    string name = p.Name;
                    if (drs.Contains(name))
                    {
                        if (!p.CanWrite)
                        {
                            continue;
                        }
                        object value = dr[name];
                        if (value != DBNull.Value)
                        {
                            p.SetValue(t, value, null);
                        }
                    }
                }
                return t;
            }
            catch { throw; }
        }

        /// <summary>
        /// Same matching as DataTableToModel but makes one new T per row, in row order. A null or
        /// empty table returns an empty list rather than null, so callers can iterate without a
        /// check.
        /// </summary>
        public static List<T> DataTableToList<T>(DataTable dt) where T : new()
        {
            try
            {
                if (dt == null || dt.Rows.Count == 0) //传入的table为空返回空列表
                {
                    return new List<T>();
                }
                List<T> returnlist = new List<T>();
                DataColumnCollection drs = dt.Columns;
                foreach (DataRow dr in dt.Rows)
                {
                    T t = new T();
                    // Properties are looked up again for every row, though the set is the same for
                    // each T.
                    PropertyInfo[] properties = t.GetType().GetProperties();
                    foreach (PropertyInfo p in properties)
                    {
                        string name = p.Name;
                        if (drs.Contains(name))
                        {
                            if (!p.CanWrite)
                            {
                                continue;
                            }
                            object value = dr[name];
                            if (value != DBNull.Value)
                            {
                                p.SetValue(t, value, null);
                            }
                        }
                    }
                    returnlist.Add(t);
                }
                return returnlist;
            }
            catch { throw; }
        }
    }
}
