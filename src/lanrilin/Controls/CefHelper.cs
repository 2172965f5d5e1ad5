/*
 * Sets up the Chromium runtime for the process: command-line switches, logging, and a custom URL
 * scheme served by ResourceSchemeHandlerFactory.
 */
using CefSharp;
using CefSharp.SchemeHandler;
using CefSharp.WinForms;
using System.Linq;
using lanrilin.EventHandlers;

namespace lanrilin.Controls
{
    public class CefHelper
    {
        /// <summary>
        /// Cef.Initialize may run only once per process and must come before any ChromiumWebBrowser
        /// is created. EnableHighDPISupport has to be called before it.
        /// </summary>
        public static void InitCef()
        {
            #region 初始化Cef
            Log.WriterNormalLog("Cef 初始化开始......");
            Cef.EnableHighDPISupport();
            var settings = new CefSettings();
            // These switches turn off GPU acceleration, compositing and vsync, proxy detection and
            // pinch zoom, and enable media streams.
            settings.CefCommandLineArgs.Add("disable-gpu", "1");
            settings.CefCommandLineArgs.Add("disable-gpu-compositing", "1");
            settings.CefCommandLineArgs.Add("enable-begin-frame-scheduling", "1");
            settings.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
            settings.CefCommandLineArgs.Add("disable-direct-write", "1");
            settings.CefCommandLineArgs.Add("proxy-auto-detect", "0");
            settings.CefCommandLineArgs.Add("no-proxy-server", "1");
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            settings.CefCommandLineArgs.Add("disable-pinch", "1");
            settings.LogSeverity = LogSeverity.Disable;
            // Requests to the Configs.Scheme scheme on Configs.DomainName go to
            // ResourceSchemeHandlerFactory. The flags let fetch and cross-origin requests reach
            // it.
            settings.RegisterScheme(new CefCustomScheme
            {
                SchemeName = ResourceSchemeHandlerFactory.SchemeName,
                SchemeHandlerFactory = new ResourceSchemeHandlerFactory(),
                IsFetchEnabled = true,
                IsLocal = true,
                IsCorsEnabled = true,
                IsSecure = true,
                DomainName = Configs.DomainName
            });
            // performDependencyCheck makes startup check that the CEF files are present and throw
            // if they are not.
            Cef.Initialize(settings, performDependencyCheck: true, browserProcessHandler: null);
            #endregion
        }
    }
}
