// Stand-in for CefSharp's global setup (Cef, CefSettings, CefCustomScheme, BrowserSettings and their enums).
// No Chromium is started: Initialize only keeps the settings, so that ChromiumWebBrowser can serve
// the registered schemes through their factories.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        internal static CefSettings Settings;

        public static void EnableHighDPISupport()
        {
        }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck, object browserProcessHandler)
        {
            Settings = settings;
            return true;
        }
    }

    public class CefSettings
    {
        internal readonly List<CefCustomScheme> CefCustomSchemes = new List<CefCustomScheme>();

        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        public LogSeverity LogSeverity { get; set; }

        public void RegisterScheme(CefCustomScheme scheme)
        {
            CefCustomSchemes.Add(scheme);
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public string DomainName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
        public bool IsFetchEnabled { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCorsEnabled { get; set; }
        public bool IsSecure { get; set; }
    }

    public enum LogSeverity
    {
        Default = 0,
        Disable = 99
    }

    public class BrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
        public CefState WebSecurity { get; set; }
        public string DefaultEncoding { get; set; }
    }

    public enum CefState
    {
        Default = 0,
        Enabled = 1,
        Disabled = 2
    }

    /// <summary>
    /// Chromium's net error numbers for the failures the stand-in reports.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        Aborted = -3,
        FileNotFound = -6,
        ConnectionRefused = -102,
        NameNotResolved = -105,
        HttpResponseCodeFailure = -379
    }
}
