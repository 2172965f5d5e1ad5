/*
 * Holds the process-wide state shared by the forms and browser wrappers: the main,
 * secondary-screen and online forms, the browser objects created on them, the loaded Configs and
 * device flags. FormMain calls init once to build the main browser, FormBack calls
 * CreateBrowserBack when it loads, and Switchwindow opens the online form over frmShow.
 * ClearMemory can be called from anywhere to force a garbage collection and log who called it.
 */
using CefSharp;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lanrilin.Browser;
using lanrilin.Controls;
using lanrilin.EventHandlers;
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using System.Net.Security;

namespace lanrilin
{
    public class App
    {
        public static bool isClose = false;
        public static Form frmOnLine = null;
        public static Form frmBack = null;
        public static Form frmShow = null;
        static SQLitePlugin plugin = new SQLitePlugin();
        public static BrowserBack browserBackObj = null;
        public static BrowserShow browserShowObj = null;
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);
        internal static void CreateBrowserBack(FormBack formBack)
        {
            browserBackObj = new BrowserBack(formBack);
        }

        public static int useCardReader = 0;
        internal static Screen secondaryScreen = null;
        /// <summary>
        /// Replaced wholesale by Configs.SetUpdateConfig when the downloaded update settings carry
        /// parameters, so values read from it before the update check may differ from later ones.
        /// </summary>
        internal static Configs Config = new Configs();
        internal static IJavascriptCallback common_print_function;
        internal static BrowserPopup popupObj;
        public static Form mainform;
        internal static bool hasCustomerDisplay = true;
        /// <summary>
        /// Evaluated once, when App is first used, so printers added while the program runs are not
        /// reflected here.
        /// </summary>
        internal static readonly String Printers = Utils.getPrinters();
        public static void ClearMemory(string msg = "")
        {
            StackTrace st = new StackTrace();
            // Frame 0 is ClearMemory itself, so frame 1 is the caller whose class and method name
            // go into the log.
            StackFrame sf = st.GetFrame(1);
            MethodBase methodInfo = sf.GetMethod();
            var className = methodInfo.ReflectedType.Name;

            // Waiting for finalizers right after the collection lets objects released by
            // finalizers be freed in the same pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to trim the working set of the process as
                // far as it can.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            Log.WriterNormalLog("ClassName:" + className + " MethodName:" + methodInfo.Name + "......SQL:" + msg);
        }
        public static string BeforeInit()
        {
            UserHelper.ReadCard_init(null);      //读卡器连接

            return UserHelper.SendToWebBrowser();
        }

        public static Control init(Form form)
        {
            Log.WriterNormalLog("登录画面初始加载......");
            // init must run before Switchwindow or Reload, which both go through browserShowObj;
            // the returned browser control is left for the caller to place on its form.
            browserShowObj = new BrowserShow(form);
            mainform = form;
            popupObj = new BrowserPopup(new lanrilin.Popup.Frm_Popup());
            return browserShowObj.browser;
        }

        internal static void Switchwindow(string param)
        {
            // Only the first call builds the online form; while frmOnLine stays non-null, further
            // calls do nothing.
            if (frmOnLine == null)
            {
                frmOnLine = new FormOnline(frmShow, param);
                // BeginInvoke queues the modal ShowDialog on the main form's UI thread and returns
                // at once, so a caller on a browser callback thread is not blocked until the
                // dialog closes.
                browserShowObj.mainform.BeginInvoke((Action)(() =>
                {
                    // 弹出模式窗体（意味着模态, 不可操作其他窗体）效果是对话框  
                    frmOnLine.ShowDialog(frmShow);
                    // Runs only after the dialog closes, handing focus back to frmShow.
                    frmShow.Select();
                    frmShow.Focus();
                }));
            }
        }
    }
}
