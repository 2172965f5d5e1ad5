/*
 * Posts form fields and files to a URL as one multipart/form-data request and returns the response
 * body read as UTF-8. Fields are written first, then each file under the field name "file". Every
 * part is preceded by a boundary line, and a closing boundary ends the body.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace helper
{
    public class HttpHelper
    {
        /// <summary>
        /// 以multipart/form-data上传表单字段和文件(文件字段名为file),返回响应内容
        /// </summary>
        public static string HttpUploadFile(string url, string[] files, NameValueCollection fields)
        {
            // The boundary is the current tick count in hex, so it changes from call to call.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            // The leading CRLF ends the previous part's content; before the first part it forms a
            // blank preamble line.
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // Without this, the request would send an Expect header and wait for a 100-Continue
            // reply before the body.
            request.ServicePoint.Expect100Continue = false;
            using (Stream stream = request.GetRequestStream())
            {
                foreach (string key in fields.Keys)
                {
                    stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    byte[] field = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", key, fields[key]));
                    stream.Write(field, 0, field.Length);
                }
                foreach (string file in files)
                {
                    stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    // Only the file's name, not its folder, is sent as the filename, and each file
                    // is declared as generic binary.
                    byte[] header = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", Path.GetFileName(file)));
                    stream.Write(header, 0, header.Length);
                    // 数据库文件可能正被打开,以共享方式读取
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        fs.CopyTo(stream);
                    }
                }
                // The trailing "--" marks the closing delimiter, after which no parts follow.
                byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(trailer, 0, trailer.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
