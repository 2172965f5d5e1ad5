/*
 * Shows a borderless, topmost window covering the whole secondary screen and hosts the back
 * browser on it. On load it sizes itself to the screen given to its constructor, asks App to
 * create the browser and collapses the second split panel; after that, any move snaps it back to
 * the screen's bounds.
 */
using POS.Core.Model;
using System;
using System.Drawing;
using System.Windows.Forms;
using lanrilin.Controls;

namespace lanrilin
{
    public partial class FormBack : Form
    {
        public SplitContainer splitContainer1;

        /// <summary>
        /// Set only by the Screen constructor; setScreenBounds reads it on load, so the form has to
        /// be built with a screen.
        /// </summary>
        private Screen screen;
        private int width = 1366;
        private int height = 768;
        private bool isLoad = false;

        public FormBack()
        {
            InitializeComponent();
        }

        public FormBack(Screen screen)
        {
            InitializeComponent();
            this.screen = screen;
        }
        private void setScreenBounds()
        {
            // Example: a 1920x1080 screen to the right of a 1366-wide primary has bounds starting
            // at (1366, 0), so the form moves there and grows to 1920x1080.
            width = this.screen.Bounds.Width;
            height = this.screen.Bounds.Height;
            Point p = new Point(this.screen.Bounds.Location.X, this.screen.Bounds.Location.Y);
            this.Location = p;
            this.Size = new Size(width, height);
        }
        private void FormBack_Load(object sender, EventArgs e)
        {
            // Set before setScreenBounds so the LocationChanged it raises is handled; setting the
            // same location again raises nothing, so the two handlers do not loop.
            isLoad = true;
            setScreenBounds();

            this.InvokeOnUiThreadIfRequired(() =>
            {
                App.CreateBrowserBack(this);

                // Collapsing Panel2 leaves Panel1 filling the whole form.
                splitContainer1.Panel2Collapsed = true;
            });
        }

        private void FormBack_LocationChanged(object sender, EventArgs e)
        {
            if (isLoad)
            {
                setScreenBounds();

            }
        }
    }
}
