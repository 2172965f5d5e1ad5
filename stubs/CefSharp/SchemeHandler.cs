// Stand-in for CefSharp's scheme handling (ISchemeHandlerFactory, IResourceHandler, the CefSharp.SchemeHandler
// namespace). IResourceHandler has this stand-in's own small shape:
//   ProcessRequest(request) is called once per request; the handler then answers through
//   StatusCode (200 ok, 400 and up an error), MimeType and Stream (the body, or null; read and closed by the caller).
// ResourceLoader reads an address the way the browser would here: a registered scheme+domain through its
// factory's handler, an http(s) address by a real GET (only this machine answers here; a name that can't be
// resolved fails as ERR_NAME_NOT_RESOLVED), a local path or file: address from the disk, anything else fails
// as a name that can't be resolved.
using System;
using System.IO;

namespace CefSharp
{
    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public interface IResourceHandler
    {
        void ProcessRequest(IRequest request);

        int StatusCode { get; }

        string MimeType { get; }

        Stream Stream { get; }
    }
}

namespace CefSharp.SchemeHandler
{
    internal class Request : IRequest
    {
        public string Url { get; set; }
    }

    internal class Response
    {
        public CefErrorCode ErrorCode;
        public string ErrorText;
        public int StatusCode;
        public string MimeType;
        public byte[] Data;
    }

    internal static class ResourceLoader
    {
        public static Response Fetch(IBrowser browser, IFrame frame, string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && Cef.Settings != null)
            {
                foreach (CefCustomScheme scheme in Cef.Settings.CefCustomSchemes)
                {
                    if (string.Equals(scheme.SchemeName, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                        && (string.IsNullOrEmpty(scheme.DomainName) || string.Equals(scheme.DomainName, uri.Host, StringComparison.OrdinalIgnoreCase)))
                    {
                        var request = new Request { Url = url };
                        IResourceHandler handler = scheme.SchemeHandlerFactory.Create(browser, frame, scheme.SchemeName, request);
                        if (handler != null)
                        {
                            return FromHandler(handler, request);
                        }
                    }
                }
            }

            if (uri != null && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return Get(uri);
            }

            string path = url.Split('?')[0];
            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(path).LocalPath;
            }
            else if (!Path.IsPathRooted(path))
            {
                return Error(CefErrorCode.NameNotResolved, "ERR_NAME_NOT_RESOLVED");
            }
            if (!File.Exists(path))
            {
                return Error(CefErrorCode.FileNotFound, "ERR_FILE_NOT_FOUND");
            }
            return new Response { StatusCode = 200, Data = File.ReadAllBytes(path) };
        }

        private static Response Get(Uri uri)
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    byte[] data = client.DownloadData(uri);
                    return new Response { StatusCode = 200, MimeType = client.ResponseHeaders["Content-Type"], Data = data };
                }
            }
            catch (System.Net.WebException ex)
            {
                var http = ex.Response as System.Net.HttpWebResponse;
                if (http != null)
                {
                    Response response = Error(CefErrorCode.HttpResponseCodeFailure, "ERR_HTTP_RESPONSE_CODE_FAILURE");
                    response.StatusCode = (int)http.StatusCode;
                    return response;
                }
                return ex.Status == System.Net.WebExceptionStatus.ConnectFailure
                    ? Error(CefErrorCode.ConnectionRefused, "ERR_CONNECTION_REFUSED")
                    : Error(CefErrorCode.NameNotResolved, "ERR_NAME_NOT_RESOLVED");
            }
        }

        private static Response FromHandler(IResourceHandler handler, IRequest request)
        {
            handler.ProcessRequest(request);
            var response = new Response { StatusCode = handler.StatusCode, MimeType = handler.MimeType, Data = new byte[0] };
            using (Stream stream = handler.Stream)
            {
                if (stream != null)
                {
                    var memory = new MemoryStream();
                    stream.CopyTo(memory);
                    response.Data = memory.ToArray();
                }
            }
            if (response.StatusCode >= 400)
            {
                response.ErrorCode = CefErrorCode.HttpResponseCodeFailure;
                response.ErrorText = "ERR_HTTP_RESPONSE_CODE_FAILURE";
            }
            return response;
        }

        private static Response Error(CefErrorCode code, string text)
        {
            return new Response { ErrorCode = code, ErrorText = text, Data = new byte[0] };
        }
    }
}
