/*
 * Drives the secondary screen window. A Chromium browser showing a fixed page sits in Panel2 of
 * the form's split container, and an HTML ad control fills Panel1. Construction adds the browser,
 * reloads ad data, and builds or refreshes the ad control on Panel1's UI thread. Reload pushes
 * checkout data into the page through makeHtml. It shows Panel2 only when the data has a non-null
 * screen2ShowList; otherwise Panel2 collapses and the ads fill the window. Browser console and
 * JavaScript messages go to the normal log.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lanrilin.Controls;

namespace lanrilin
{
    /// <summary>
    /// 后台视频屏处理类
    /// </summary>
    public class BrowserBack : BrowserBase
    {
        private static string address = "https://screen.example/screen2.html";

        /// <summary>
        /// 上一次状态
        /// </summary>
        private int priceisshow;

        public override void AfterInit()
        {
            // BrowserBase calls this at the end of its own constructor, before this class's
            // constructor body runs, so splitContainer is still null here.
            this.browser.ConsoleMessage += new EventHandler<ConsoleMessageEventArgs>(DoConsoleMessage);
            this.browser.JavascriptMessageReceived += new EventHandler<JavascriptMessageReceivedEventArgs>(DoJavascriptMessage);
        }

        private AdvertHtmlControl advert = null;

        private SplitContainer splitContainer = null;
        public BrowserBack(FormBack form) : base(form, BrowserBack.address)
        {
            // Must be set before reloadAdvertData, because Advert_init works on this container.
            this.splitContainer = form.splitContainer1;
            form.splitContainer1.Panel2.Controls.Add(this.browser);
            reloadAdvertData();
        }

        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} [{1}] {2} => {3}", e.Source, e.Level, e.Line, e.Message));
        }

        public static void DoJavascriptMessage(object sender, JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} => {1} {2}", e.Browser, e.Frame.Name, e.Message));
        }

        /// <summary>
        /// 广告窗口
        /// </summary>
        public void Advert_close()
        {
            if (advert != null)
            {
                advert.AdControlDispose();
            }
        }

        /// <summary>
        /// 切换前台，后台窗口
        /// </summary>
        /// <param name="priceisshow"></param>
        public void switchwindow(int priceisshow)
        {
            // Repeating the current state is skipped, so padding and collapse are not reapplied.
            if (this.priceisshow == priceisshow) return;
            this.priceisshow = priceisshow;
            if (priceisshow == 1)
            {
                this.splitContainer.Panel2Collapsed = false;
                // Example: a height of 800 gives 240 / 2 = 120 pixels of padding at top and
                // bottom.
                int r = (int)(this.splitContainer.Height * 0.3) / 2;
                this.splitContainer.Panel1.Padding = new Padding(0, r, 0, r);
            }
            else
            {
                this.splitContainer.Panel2Collapsed = true;
                this.splitContainer.Panel1.Padding = new Padding(0, 0, 0, 0);

            }
            this.splitContainer.Panel1.Refresh();
        }

        private void Advert_init()
        {
            // Invoke runs the block synchronously on Panel1's thread, so Panel1's handle must
            // already exist.
            this.splitContainer.Panel1.Invoke(new Action(() =>
            {
                if (advert == null)
                {
                    // The first call clears Panel1 before adding the ad control; later calls only
                    // refresh the existing control with InitAds.
                    this.splitContainer.Panel1.Controls.Clear();
                    this.splitContainer.Panel1.Refresh();
                    advert = new AdvertHtmlControl();
                    advert.Init();
                    advert.Dock = DockStyle.Fill;
                    splitContainer.Panel1.Controls.Add(advert);
                }
                else
                {
                    advert.InitAds();
                }
            }));
        }



        public void reloadAdvertData()
        {
            UserHelper.reloadAdvertData();
            Advert_init();
        }

        /// <summary>
        /// 收银后刷新数据
        /// </summary>
        /// <returns></returns>
        public bool Reload(object data)
        {
            var json = JsonConvert.SerializeObject(data);
            // The JSON is inlined as a JavaScript literal, and RunJS only queues the call, so the
            // pane switch below happens before the page updates.
            this.RunJS("makeHtml(" + json + ");");
            // Round-tripping to a dictionary checks the key whatever type data has; for example
            // {"screen2ShowList":null} selects state 0.
            var items = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if (!items.ContainsKey("screen2ShowList") || items["screen2ShowList"] == null)
            {
                this.switchwindow(0);
            }
            else
            {
                this.switchwindow(1);
            }
            return true;
        }

        /// <summary>
        /// Acts on App.browserBackObj, not necessarily on this instance. It closes the ads, then
        /// the browser, clears the static reference, and logs any error.
        /// </summary>
        internal void CloseAll()
        {
            try
            {
                if (App.browserBackObj != null)
                {
                    App.browserBackObj.Advert_close();
                    App.browserBackObj.CloseApp();
                    App.browserBackObj = null;
                }
            }
            catch (Exception e)
            {
                Log.WriterExceptionLog(e.Message);
            }
        }

        internal void Reload_FromUpSetting()
        {
            // Reloads only when an ad control exists and its showad differs from the setting, with
            // an empty setting read as "1". Example: showad "1" with setting "0" reloads; with
            // setting "" it does not.
            if (this.advert != null && !this.advert.showad.Equals(string.IsNullOrEmpty(UserHelper.settings.setting.show_ad) ? "1" : UserHelper.settings.setting.show_ad))
                this.reloadAdvertData();
        }
    }
}
