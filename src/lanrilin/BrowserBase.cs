/*
 * Base that builds a docked ChromiumWebBrowser for a form. BeforeInit runs first, then the browser
 * is created with file-URL access disabled, web security on and legacy JavaScript binding enabled,
 * and AfterInit runs last so subclasses can attach handlers. EvaluateScript blocks for a result,
 * RunJS queues script on the form's UI thread without waiting, and CloseApp closes and disposes
 * the browser.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Windows.Forms;
using lanrilin.Controls;

namespace lanrilin
{
    public class BrowserBase
    {
        public Form mainform;
        public ChromiumWebBrowser browser;

        public virtual void BeforeInit()
        {
        }

        public virtual void AfterInit()
        {
        }

        public BrowserBase(Form form, string address)
        {
            // Runs before mainform and browser are assigned, so overrides cannot use either of
            // them.
            this.BeforeInit();
            this.mainform = form;
            var setting = new BrowserSettings
            {
                FileAccessFromFileUrls = CefState.Disabled,
                UniversalAccessFromFileUrls = CefState.Disabled,
                DefaultEncoding = "UTF-8"
            };
            setting.WebSecurity = CefState.Enabled;
            this.browser = new ChromiumWebBrowser(address);
            this.browser.Dock = DockStyle.Fill;
            this.browser.BrowserSettings = setting;
            this.browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            this.AfterInit();
        }

        public JavascriptResponse EvaluateScript(string script,TimeSpan timeout)
        {
            JavascriptResponse response = null;
            if (this.browser.IsBrowserInitialized && !this.browser.IsDisposed && !this.browser.Disposing)
            {
                try
                {
                    // Blocks the caller until the script finishes or the timeout passes. It
                    // returns null when the browser is not ready or the call fails, logging the
                    // inner exception's message.
                    response = this.browser.EvaluateScriptAsync(script, timeout).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Log.WriterNormalLog((e.InnerException ?? e).Message);
                }

            }

            return response;
        }

        public void RunJS(string jsCodeStr)
        {
            // BeginInvoke needs the form's handle. The initialization check runs when the queued
            // call executes, and script sent before that is dropped.
            this.mainform.BeginInvoke(new MethodInvoker(() =>
            {
                if (this.browser.IsBrowserInitialized)
                    this.browser.EvaluateScriptAsync(jsCodeStr);
            }));

        }

        internal void CloseApp()
        {
            try
            {
                if (this.browser != null&&!this.browser.Disposing)
                {
                    if (this.browser.IsBrowserInitialized)
                        this.browser.GetBrowser().CloseBrowser(true);
                    this.browser.Dispose();
                    // Cleared so that a second CloseApp does nothing.
                    this.browser = null;
                }
            }
            catch (Exception e)
            {
                Log.WriterNormalLog(e.Message);
            }
        }
    }
}
