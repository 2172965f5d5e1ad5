// Stands in for AutoUpdater.NET (AutoUpdaterDotNET, not served for net48): the update check, download and
// start of the installer, with only the members lanrilin's FormMain calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public Version InstalledVersion { get; set; }

        public string CurrentVersion { get; set; }

        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static event ApplicationExitEventHandler ApplicationExitEvent;

        /// <summary>
        /// Fetches the XML at appCast (&lt;item&gt;&lt;version/&gt;&lt;url/&gt;&lt;/item&gt;) on a background thread and
        /// raises CheckForUpdateEvent on the thread that called Start (through its first open form, or
        /// its synchronization context), with null when the XML can't be had.
        /// </summary>
        public static void Start(string appCast, Assembly myAssembly)
        {
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            SynchronizationContext context = SynchronizationContext.Current;
            Thread worker = new Thread(() =>
            {
                UpdateInfoEventArgs args = Check(appCast, myAssembly);
                Action raise = () => CheckForUpdateEvent?.Invoke(args);
                if (form != null && form.IsHandleCreated)
                {
                    form.BeginInvoke(raise);
                }
                else if (context != null)
                {
                    context.Post(state => raise(), null);
                }
                else
                {
                    raise();
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Downloads args.DownloadURL into a new temporary folder and starts it (an .exe through mono when
        /// running on Mono). Raises ApplicationExitEvent and returns true once the installer is started;
        /// a failed download throws.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            Uri url = new Uri(args.DownloadURL);
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string name = Path.GetFileName(url.LocalPath);
            string file = Path.Combine(folder, string.IsNullOrEmpty(name) ? "update.exe" : name);
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(url, file);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(file);
            if (Type.GetType("Mono.Runtime") != null && file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                startInfo = new ProcessStartInfo("mono", "\"" + file + "\"");
            }
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = folder;
            if (Process.Start(startInfo) == null)
            {
                return false;
            }
            ApplicationExitEvent?.Invoke();
            return true;
        }

        private static UpdateInfoEventArgs Check(string appCast, Assembly assembly)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                using (WebClient webClient = new WebClient())
                {
                    document.Load(new MemoryStream(webClient.DownloadData(appCast)));
                }
                string currentVersion = document.SelectSingleNode("/item/version").InnerText.Trim();
                // The installed version is the file version, the one the program reports as its own.
                Version installedVersion = new Version(FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
                UpdateInfoEventArgs args = new UpdateInfoEventArgs();
                args.CurrentVersion = currentVersion;
                args.InstalledVersion = installedVersion;
                args.IsUpdateAvailable = new Version(currentVersion) > installedVersion;
                args.DownloadURL = document.SelectSingleNode("/item/url").InnerText.Trim();
                return args;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
