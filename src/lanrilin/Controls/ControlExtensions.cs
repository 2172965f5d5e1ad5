using System.Windows.Forms;

namespace lanrilin.Controls
{
    public static class ControlExtensions
    {
        /// <summary>
        /// This method is necessary to ensure the right thread is accessing the control
        /// from which a method is called
        /// </summary>
        /// <param name="control">Windows Forms Control</param>
        /// <param name="action">Method that updates the control</param>
        public static void InvokeOnUiThreadIfRequired(this Control control, System.Action action)
        {
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated)
                return;

            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
