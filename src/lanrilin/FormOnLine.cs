/*
 * Shows a full-screen modal form hosting a browser on the online URL from App.Config, with an
 * external object bound for page script. The data string passed to the constructor is kept and,
 * each time a frame finishes loading, assigned to a global on the page by running it as script.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using lanrilin.Browser;
using lanrilin.Controls;

namespace lanrilin
{
    public partial class FormOnline : Form
    {
        /// <summary>
        /// Field initialisers run before the constructor, so this URL with a fresh GUID query is
        /// ready when addChrome uses it; it reads App.Config at that moment.
        /// </summary>
        public string WebBrowserURL = App.Config.ONLINEURL + "?t=" +  Guid.NewGuid().ToString();
        public Form parentform = null;
        readonly SQLitePlugin plugin = new SQLitePlugin();
        string param ="";
        BrowserBase browserBase = null;

        public FormOnline(Form parentform, string data)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
            addChrome(data);
            this.parentform = parentform;
        }
        private void addChrome(string data) {

            param = data;
            browserBase = new BrowserBase(this, WebBrowserURL);
            browserBase.browser.FrameLoadEnd += Browser_FrameLoadEnd;

            browserBase.browser.JavascriptObjectRepository.Register("external", new OnLine(browserBase), false, CefSharp.BindingOptions.DefaultBinder);
        }

        private void Browser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            var browser = (CefSharp.WinForms.ChromiumWebBrowser)sender;
            // param is spliced into the script text, so it must be a valid JavaScript expression
            // such as a JSON object; FrameLoadEnd fires once per frame, so a page with iframes
            // runs the assignment in each.
            browser.EvaluateScriptAsync("Window.parentinfo=" + param);
        }
        private void FormOnline_Load(object sender, EventArgs e)
        {
            // The browser is created in the constructor but only added to the form's controls on
            // Load.
            this.InvokeOnUiThreadIfRequired(() => this.Controls.Add(browserBase.browser));
        }

        private void FormOnline_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
    }
}
