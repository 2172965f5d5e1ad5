/*
 * Serves the online login page. Its methods read the signed-in user's token and ids from
 * UserHelper, clear and dispose this page's browser when leaving it, and forward print data
 * through App.common_print_function, the callback the main page registered with
 * Notify.switchwindow.
 */
using System;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json.Linq;
using lanrilin.Controls;

namespace lanrilin.Browser
{

    /// <summary>
    /// 登录页面调用的方法
    /// </summary>
    public class OnLine
    {
         /// <summary>
         /// These fields are static, so the most recently constructed OnLine sets the browser and
         /// form seen by every instance.
         /// </summary>
         static ChromiumWebBrowser _instanceBrowser = null;
         static FormOnline _instanceMainForm = null;
        /// <summary>
        /// browserBase.mainform must be a FormOnline, or the cast throws.
        /// </summary>
        public OnLine(BrowserBase browserBase)
        {
            _instanceBrowser = browserBase.browser;
            _instanceMainForm = (FormOnline)browserBase.mainform;
        }

        //显示开发者工具
        public void showDevTools()
        {
           
            _instanceBrowser.GetBrowser().ShowDevTools();
        }

        //跳转
        public void switchwindow()
        {
            try
            {
                // localStorage is cleared before the browser is disposed and App.frmOnLine
                // released; errors are only logged.
                _instanceBrowser.ExecuteScriptAsync("localStorage.clear()");
                _instanceBrowser.Dispose();
                App.frmOnLine = null;
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog(ex.Message);
            }

        }

        public string getaccesstoken()
        {
            // Drops the "Bearer " prefix, so "Bearer abc" becomes "abc".
            return UserHelper.userinfo.Accesstoken.Replace("Bearer ", "");
        }

        public string getsysuid()
        {
            return UserHelper.userinfo.Sysuid;

        }
        public string getsyssid()
        {
            return UserHelper.userinfo.Syssid;

        }

        public void PrintPOS(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            // With no registered callback the call throws and the message goes to onfail. Success
            // only means the data were passed on.
            try
            {

                //从外部 返回页面  把数据发转换成ARR格式发送给外部页面
                App.common_print_function.ExecuteAsync(jsonText);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintPOS success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }
    }
}
