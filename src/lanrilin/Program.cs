using System;
using System.Configuration;
using System.Windows.Forms;
using Newtonsoft.Json;
using lanrilin.Controls;

namespace lanrilin
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Log.DeleteLog();
            // The "Config" setting (Configs as JSON, the form of ver.xml's parms) replaces the built-in addresses.
            string config = ConfigurationManager.AppSettings["Config"];
            if (!string.IsNullOrEmpty(config))
            {
                App.Config = JsonConvert.DeserializeObject<Configs>(config);
            }
            App.frmShow = new FormMain();
            Application.Run(App.frmShow);
        }
    }
}
