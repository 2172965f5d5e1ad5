// Stand-in for CefSharp's JavaScript binding: the repository of bound objects, the callback the page
// passes to them, and the response of a script. There is no JavaScript engine: the repository hands the
// bound objects back by name (GetBoundObject) to whatever plays the page's part.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);

        bool IsDisposed { get; }

        bool CanExecute { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public void Register(string name, object obj, bool isAsync, BindingOptions options)
        {
            objects[name] = obj;
        }

        /// <summary>
        /// The object registered under name, or null.
        /// </summary>
        public object GetBoundObject(string name)
        {
            object obj;
            objects.TryGetValue(name, out obj);
            return obj;
        }
    }
}
