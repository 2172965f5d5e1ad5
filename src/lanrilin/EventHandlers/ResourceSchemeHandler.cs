/*
 * Serves local files to the browser. ProcessRequest maps the request URL's path onto the program
 * directory and sets StatusCode, MimeType and Stream, which the caller reads afterwards. An
 * instance holds the result of its most recent request.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.IO;

namespace lanrilin.EventHandlers
{
    /// <summary>
    /// 本地资源：地址的路径（去掉参数）对应程序目录下的文件，不存在时返回 404
    /// </summary>
    public class ResourceSchemeHandler : IResourceHandler
    {
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".js", "application/javascript" },
            { ".css", "text/css" },
            { ".json", "application/json" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" }
        };

        public int StatusCode { get; private set; }

        public string MimeType { get; private set; }

        public Stream Stream { get; private set; }

        public void ProcessRequest(IRequest request)
        {
            string path = new Uri(request.Url).LocalPath.TrimStart('/');
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!File.Exists(file))
            {
                StatusCode = 404;
                MimeType = "text/html";
                return;
            }
            string mimeType;
            StatusCode = 200;
            // The extension lookup ignores case, so ".PNG" gives image/png; unlisted extensions
            // fall back to application/octet-stream.
            MimeType = MimeTypes.TryGetValue(Path.GetExtension(file), out mimeType) ? mimeType : "application/octet-stream";
            // The open file stream is handed to the caller through Stream and is not closed here.
            Stream = File.OpenRead(file);
        }
    }
}
