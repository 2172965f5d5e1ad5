/*
 * A fixed-size 800x600 dialog that hosts the shared popup browser from App.popupObj. init shows it
 * on the main form's UI thread, and a close by the user only hides it, so the same form and
 * browser can be shown again.
 */
using System;
using System.Windows.Forms;
using lanrilin.Controls;

namespace lanrilin.Popup
{
    /// <summary>
    /// 弹出窗口,承载 App.popupObj 的浏览器,init 时显示
    /// </summary>
    public class Frm_Popup : Form
    {
        public Frm_Popup()
        {
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += Frm_Popup_Load;
            this.FormClosing += Frm_Popup_FormClosing;
        }

        public void init()
        {
            // init may be called from any thread; showing is marshalled through the main form's UI
            // thread.
            App.mainform.InvokeOnUiThreadIfRequired(() =>
            {
                this.Show();
                this.Activate();
            });
        }

        private void Frm_Popup_Load(object sender, EventArgs e)
        {
            // Load fires once, on the first Show, so the browser is added a single time.
            this.Controls.Add(App.popupObj.browser);
        }

        // 关闭时只隐藏,下次 init 可再显示
        private void Frm_Popup_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for other reasons, such as application exit, are not cancelled, so the form
            // really closes then.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
