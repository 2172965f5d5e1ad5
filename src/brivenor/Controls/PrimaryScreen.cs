/*
 * Queries the whole-screen device context through GDI to report DPI, physical and logical screen
 * sizes, and scale factors relative to 96 DPI. Every member takes the DC with GetDC, reads
 * GetDeviceCaps values and releases it before returning, so nothing is cached and each call
 * reflects current settings. GetPositionScale maps three common scaling levels to fixed factors.
 */
using System;
using System.CodeDom;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace brivenor.Controls
{
    public class PrimaryScreen
    {
        //常数部分
        const int HORZRES = 8;	//PC屏幕水平分辨率
        const int VERTRES = 10;	//PC屏幕垂直分辨率
        const int LOGPIXELSX = 88;	//PC系统水平DPI
        const int LOGPIXELSY = 90;	//PC系统垂直DPI
        /// <summary>
        /// Desktop uses the DESKTOP values and gives physical pixels. WorkingArea uses
        /// HORZRES/VERTRES, which give the whole-screen size as the process sees it, taskbar
        /// included.
        /// </summary>
        const int DESKTOPVERTRES = 117;	//PC桌面垂直分辨率（屏幕分辨率比）
        const int DESKTOPHORZRES = 118;	//PC桌面水平分辨率（屏幕分辨率比）

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(
            IntPtr hdc,  // handle to DC
            int nIndex  // index of capability
        );
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        /// <summary>
        /// 当前水平DPI
        /// </summary>
        public static int DpiX
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                int iFactor = GetDeviceCaps(hdc, LOGPIXELSX);
                // The DC came from GetDC(IntPtr.Zero), so it is released against the same null
                // window handle.
                ReleaseDC(IntPtr.Zero, hdc);
                return iFactor;
            }
        }

        /// <summary>
        /// 当前垂直DPI
        /// </summary>
        public static int DpiY
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                int iFactor = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);
                return iFactor;
            }
        }


        /// <summary>
        /// 桌面分辨率
        /// </summary>
        public static Size Desktop
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                Size size = new Size
                {
                    Width = GetDeviceCaps(hdc, DESKTOPHORZRES),
                    Height = GetDeviceCaps(hdc, DESKTOPVERTRES)
                };
                ReleaseDC(IntPtr.Zero, hdc);
                return size;
            }
        }

        /// <summary>
        /// 屏幕工作区域
        /// </summary>
        public static Size WorkingArea
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                Size size = new Size
                {
                    Width = GetDeviceCaps(hdc, HORZRES),
                    Height = GetDeviceCaps(hdc, VERTRES)
                };
                ReleaseDC(IntPtr.Zero, hdc);
                return size;
            }
        }

        /// <summary>
        /// 水平显示比
        /// </summary>
        public static float ScaleX => DpiX / 96F;

        /// <summary>
        /// 垂直显示比
        /// </summary>
        public static float ScaleY => DpiY / 96F;


        /// <summary>
        /// Uses only the horizontal DPI.
        /// </summary>
        public static float GetPositionScale()
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            int iFactor = GetDeviceCaps(hdc, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, hdc);
            // Example: 144 DPI gives 150, which returns 0.65. Levels not listed, such as 110 or
            // 100, fall to 1.
            switch (Convert.ToInt32(iFactor / 96F * 100F))
            {
                case 125:
                    {
                        return 0.8f;
                    }
                case 150:
                    {
                        return 0.65f;
                    }
                case 175:
                    {
                        return 0.575f;
                    }
                default:
                    {
                        return 1f;
                    }
            }
        }
    }
}
