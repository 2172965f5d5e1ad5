/*
 * Rotates advert pages in an embedded Chromium browser, one tick per second. Init makes sure the
 * file and cache directories exist and calls InitAds, which takes the list from UserHelper.advert.
 * FileManager then downloads the files and generates HTML pages before the list goes to updateAds.
 * updateAds keeps either the regular or the default items according to the show_ad setting,
 * restarts playback and docks the browser to fill the control, or undocks it when nothing
 * qualifies. Each tick runs on the UI thread, counts seconds against the current item's Duration
 * and moves on through NextPlay, which also halts rotation when show_ad is "0".
 */
using POS.Core.Model;
using POS.Core.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using lanrilin.Files;
using CefSharp.WinForms;
using CefSharp;
using Newtonsoft.Json;

namespace lanrilin.Controls
{
    public class AdvertHtmlControl : UserControl
    {

        /// <summary>
        /// Reads show_ad from settings, treats null or empty as "1" and stores the result in
        /// showad. If the settings chain throws, the last stored value is kept. Only "1" counts as
        /// showing ads, so "0" and "2" both give false.
        /// </summary>
        private bool isShowAd
        {
            get
            {
                try
                {
                    if (!showad.Equals(UserHelper.settings.setting.show_ad))
                    {
                        showad = string.IsNullOrEmpty(UserHelper.settings.setting.show_ad) ? "1" : UserHelper.settings.setting.show_ad;
                    }
                }
                catch
                {

                }
                return "1".Equals(showad);
            }
        }

        /// <summary>
        /// 是否显示广告
        /// </summary>
        public string showad { get; private set; } = "";

        public AdvertHtmlControl()
        {
            // This is a static switch, so it turns off the cross-thread access check for every
            // control in the process, not just this one.
            Control.CheckForIllegalCrossThreadCalls = false;

            // The browser is built in the constructor, so in Init isRun only changes which message
            // is logged.
            InitializeComponent();
            items = new List<ADItem>();
            _timer = new System.Timers.Timer();
            _timer.Interval = 1000;
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Playlist after show_ad filtering. index and currntDurtion track the current item and how
        /// many seconds it has run.
        /// </summary>
        List<ADItem> items;

        int currntDurtion;

        int index;

        // 标志广告是否运行
        bool isRun;

        System.Timers.Timer _timer;
        public void Init()
        {
            try
            {
                Log.WriterNormalLog("广告位没有初始化,开始初始化广告位");
                // 文件路径检测
                if (!System.IO.Directory.Exists(Configs.FileDir))
                {
                    System.IO.Directory.CreateDirectory(Configs.FileDir);
                }
                if (!System.IO.Directory.Exists(Configs.CacheDir))
                {
                    System.IO.Directory.CreateDirectory(Configs.CacheDir);
                }
                //init的外部用户调用记录
                Log.WriterNormalLog("初始化广告位方法被使用者外部调用");
                if (!isRun)
                {
                    Log.WriterNormalLog("加载广告UI组件成功");
                    // 初始化广告位获取数据
                    InitAds();
                    isRun = true;
                }
                else
                {
                    Log.WriterNormalLog("广告位已经初始化,init 方法被重复调用,自动过滤UI生成,只刷新广告");
                    InitAds();
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public void InitAds()
        {
            GetAds(new Action<List<ADItem>>(aditems =>
            {
                updateAds(aditems);
            }));
        }

        /// <summary>
        /// 获取广告资源
        /// </summary>
        /// <returns></returns>
        void GetAds(Action<List<ADItem>> adItemActions)
        {
            try
            {
                // The list goes straight to download and HTML generation, with no empty-list
                // fallback. Any exception sends null to updateAds.
                List<ADItem> ads = UserHelper.advert.ADItems;
                // 首先去下载广告文件
                FileManager.Instance.DownLoads(ads);
                FileManager.Instance.CreateHtmlFile(ads);
                adItemActions(ads);
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                adItemActions(null);
            }
        }

        /// <summary>
        /// 更新广告
        /// </summary>
        /// <param name="ads"></param>
        void updateAds(List<ADItem> ads)
        {

            Log.WriterNormalLog("更新广告");
            // A null list skips the rebuild, but the count check below still runs, so an existing
            // playlist restarts from its first item.
            if (ads != null)
            {
                _timer.Stop();
                items.Clear();
                foreach (var item in ads)
                {
                    // With ads on, only items with is_default 0 are kept. With ads off, only
                    // is_default 1 items are kept, so those act as the fallback content. Any other
                    // is_default value is never played.
                    if ((isShowAd && item.is_default == 0) || (isShowAd == false && item.is_default == 1))
                    {
                        items.Add(item);
                    }

                }

            }
            // 如果有广告则播放
            if (items.Count > 0)
            {
                // 播放广告
                Begin();
                _timer.Start();
                this.chromiumWebBrowser1.Dock = DockStyle.Fill;
            }
            else
            {
                // When nothing qualifies, the browser stops filling the control, so the background
                // image set in InitializeComponent can show.
                this.chromiumWebBrowser1.Dock = DockStyle.None;
            }
        }

        /// <summary>
        /// 开始播放
        /// </summary>
        private void Begin()
        {
            if (items.Count > 0)
            {
                index = 0;
                currntDurtion = 0;
                InitLoad(index);
            }
        }

        /// <summary>
        /// 释放广告位
        /// </summary>
        public void AdControlDispose()
        {
            Log.WriterNormalLog("外部调用释放广告位组件");
            try
            {
                Log.WriterNormalLog("释放广告组件");
                isRun = false;
                _timer.Stop();
                Log.WriterNormalLog("广告组件释放成功");
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("释放广告组件异常---->" + ex.Message);
            }
        }

        /// <summary>
        /// 播放广告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A System.Timers.Timer can still raise Elapsed after Stop, so ticks that arrive while
            // the timer is disabled are dropped.
            if (!IsHandleCreated || !_timer.Enabled) return;
            Invoke(new Action(() =>
            {
                try
                {
                    // With a single item, Begin has already loaded it and ticks do nothing, so
                    // that one page stays up without reloading.
                    if (items.Count > 1)
                    {
                        if (items[index].MaterialType == SlotTypes.VDO || items[index].MaterialType == SlotTypes.IMG)
                        {
                            // 检测文件是否OK
                            if (!FileManager.Instance.IsFileExist(items[index]))
                            {
                                currntDurtion = 0;
                                index++;
                                // Wraps to 0 once index reaches items.Count, for example 0, 1, 2
                                // and back to 0 with 3 items.
                                if ((index / items.Count) > 0)
                                    index = 0;
                                return;
                            }

                        }
                        // When currntDurtion reaches Duration, for example on tick 5 for Duration
                        // 5, NextPlay runs. A Duration of 0 throws inside the try and is only
                        // logged.
                        currntDurtion++;
                        //播放时间已到
                        if (currntDurtion / items[index].Duration > 0)
                        {
                            NextPlay();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }
            }));
        }

        private void NextPlay()
        {
            // If the settings chain throws, show_ad stays "0" and rotation stops. A null setting
            // does not equal "0", so rotation continues.
            string show_ad = "0";
            try
            {
                show_ad = UserHelper.settings.setting.show_ad;
            }
            catch
            {
            }
            currntDurtion = 0;
            index++;
            // Stopping leaves the current page on screen, and only a later updateAds starts
            // rotation again.
            if (items.Count == 0 || "0".Equals(show_ad))
            {
                index = 0;
                _timer.Stop();
            }
            else
            {
                if ((index / items.Count) > 0)
                    index = 0;
                InitLoad(index);
            }
        }

        /// <summary>
        /// 播放
        /// 
        /// </summary>
        /// <param name="index"></param>
        private void InitLoad(int index)
        {
            //如果广告数量大于0
            if (items != null && items.Count > 0)
            {
                var item = items[index];


                // 检测文件是否OK
                if (FileManager.Instance.IsFileExist(item))
                {
                    // Only IMG items are loaded. Other types leave the previous page up for their
                    // duration.
                    if (item.MaterialType.Equals(SlotTypes.IMG))
                    {
                        PlayImage(item);
                    }
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// 播放图片
        /// </summary>
        /// <param name="item"></param>
        void PlayImage(ADItem item)
        {
            var path = System.IO.Path.Combine(Configs.CacheDir, item.Url.Remove(0, item.Url.LastIndexOf("/") + 1));
            // Loads the cached file with its extension replaced by .html, so pic.jpg becomes
            // pic.html. The GUID query string gives every load a distinct URL. A name with no '.'
            // makes Remove throw ArgumentOutOfRangeException.
            chromiumWebBrowser1.Load(path.Remove(path.LastIndexOf(".")) + ".html?" + Guid.NewGuid().ToString("N"));
        }

        #region '<<< Windows 窗体设计器生成的代码>>>'

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The timer is not held in components, so it is disposed separately.
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chromiumWebBrowser1 = new CefSharp.WinForms.ChromiumWebBrowser();
            this.SuspendLayout();
            // 
            // chromiumWebBrowser1
            // 
            this.chromiumWebBrowser1.ActivateBrowserOnCreation = false;
            this.chromiumWebBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chromiumWebBrowser1.Location = new System.Drawing.Point(0, 0);
            this.chromiumWebBrowser1.Name = "chromiumWebBrowser1";
            this.chromiumWebBrowser1.Size = new System.Drawing.Size(0, 0);
            this.chromiumWebBrowser1.TabIndex = 0;
            // 
            // AdvertHtmlControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.BackgroundImage = Resources.back_bg;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.chromiumWebBrowser1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "AdvertHtmlControl";
            this.Size = new System.Drawing.Size(1016, 678);
            this.ResumeLayout(false);
        }

        #endregion
        private CefSharp.WinForms.ChromiumWebBrowser chromiumWebBrowser1;
    }
}
