/*
 * Runs the startup sequence on the primary screen: it fills the working area and centres the logo,
 * checks for an application update, and only when no update is applied initialises CEF, resets
 * login state and places the main browser on the form, opening FormBack on a secondary screen if
 * one exists. Showform is reached when there is no update URL, when starting the updater throws,
 * or when the update check ends without a downloaded update. Device-change messages re-initialise
 * the card reader.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using lanrilin.Controls;
using lanrilin.Browser;
using System.Reflection;
using AutoUpdaterDotNET;

namespace lanrilin
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Windows sends this message when devices are added or removed; the DBT values below are
        /// its WParam codes, and WndProc acts only on DBT_DEVNODES_CHANGED.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;

        //插入
        public const int DBT_DEVICEARRIVAL = 0x8000;
        //结束配置更改请求，但被某一应用程序禁止
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;
        //当前配置的硬件配置文件已更改
        public const int DBT_CONFIGCHANGED = 0x0018;
        //用户定义的事件
        public const int DBT_CUSTOMEVENT = 0x8006;
        //请求删除，并且正在查询某一应用程序或组件能否移除该设备而不与其
        //它应用程序冲突
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        //拒绝请求删除
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        //设备已被删除
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        //设备已被删除但以其他方式被使用
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        //规定的硬件设备
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        //设备的安装位置已经更改
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        //允许应用程序更改当前的配置 
        public const int DBT_QUERYCHANGECONFIG = 0x0017;
        //用户定义	
        public const int DBT_USERDEFINED = 0xFFFF;

        public FormMain()
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
            int ScreenWidth = Screen.PrimaryScreen.WorkingArea.Size.Width;
            int ScreenHeight = Screen.PrimaryScreen.WorkingArea.Size.Height;
            this.Size = new System.Drawing.Size(ScreenWidth, ScreenHeight);
            this.Location = new System.Drawing.Point(0, 0);
            
            // The logo is centred horizontally and placed at 40% of the free height; e.g. a
            // 1920x1040 working area with the 397x266 logo gives (761, 309).
            int logoL = (int)(0.5 * (ScreenWidth - this.logo.Width));
            int logoT = (int)(0.4 * (ScreenHeight - this.logo.Height));
            logo.Location = new System.Drawing.Point(logoL, logoT);

            try {
                // FirstOrDefault leaves secondaryScreen null on a single monitor, which Showform
                // uses to skip the second window.
                App.secondaryScreen = Screen.AllScreens.Where(s => !s.Primary).FirstOrDefault();
            } catch (Exception ex) {
                Log.WriterNormalLog(ex.Message);
            }
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            string UpdateUrl = Configs.GetUpdateUrl();
            if (!string.IsNullOrEmpty(UpdateUrl))
            {
                AutoUpdate(UpdateUrl);
            }
            else
            {
                Showform();
            }
        }

        private void AutoUpdate(string UpdateUrl)
        {
            // In design mode neither the updater nor Showform runs.
            if (!this.DesignMode)
            {
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    Log.WriterNormalLog(UpdateUrl + ":" + assembly);
                    // The handler is attached before Start so the check result reaches
                    // AutoUpdater_CheckForUpdateEvent, which then chooses between downloading and
                    // Showform.
                    AutoUpdater.CheckForUpdateEvent += this.AutoUpdater_CheckForUpdateEvent;
                    AutoUpdater.Start(UpdateUrl, assembly);
                    AutoUpdater.ApplicationExitEvent += () => { Application.Exit(); };
                }
                catch
                {
                    // If starting the updater throws, the app goes on with the installed version.
                    Showform();
                }
            }
        }

        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args != null
                && (args.IsUpdateAvailable || !args.InstalledVersion.Equals(new System.Version(args.CurrentVersion))))
            {
                try
                {
                    string yxsdkPath = string.Format("{0}\\YxfSdk.WindowsForm.dll", Application.StartupPath);
                    string logPath = string.Format("{0}\\log", Application.StartupPath);
                    // Only after a successful download are the log folder and the bundled DLL
                    // deleted and the app exited; a false result falls through to Showform.
                    if (AutoUpdater.DownloadUpdate(args))
                    {
                        if (Directory.Exists(logPath))
                        {
                            Directory.Delete(logPath, true);
                        }
                        if (File.Exists(yxsdkPath))
                        {
                            File.Delete(yxsdkPath);
                        }
                        Application.Exit();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }
            }

            // Reached when no update applies, when the download returns false, or when it throws.
            Showform();
        }

        private void Showform()
        {
            try { 
            // CEF has to be initialised before App.init or FormBack create any browser.
            CefHelper.InitCef();            //cefinit
            UserHelper.BeforeLogin();
            // panel1 hosts the main browser control returned by App.init.
            panel1.Controls.Add(App.init(this));
            // second screen
            if(App.secondaryScreen != null)
                this.InvokeOnUiThreadIfRequired(() => {
                    App.frmBack = new FormBack(App.secondaryScreen);
                    App.frmBack.Show();
                });
            } catch(Exception e) {
                Log.WriterExceptionLog(e.Message);
                MessageBox.Show(e.Message);
            }
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disposing the panel also disposes the browser control added to it.
            panel1.Dispose();
            Log.WriterNormalLog("FormMain_FormClosing..............................");
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Log.WriterNormalLog("FormMain_FormClosed..............................");
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    // WParam carries the DBT event code; any other code is ignored.
                    switch (m.WParam.ToInt32())
                    {
                        //设备改变
                        case DBT_DEVNODES_CHANGED:
                            // Re-initialising on every device tree change lets a card reader
                            // plugged in after startup be connected.
                            UserHelper.ReadCard_init(null);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown but not rethrown, and base.WndProc below still processes the
                // message.
                MessageBox.Show(e.Message);
            }
            base.WndProc(ref m);
        }

    }
}
