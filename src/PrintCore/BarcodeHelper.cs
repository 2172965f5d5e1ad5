using System.Drawing;
using ZXing;
using ZXing.Common;

namespace PrintCore
{
    public class BarcodeHelper
    {
        /// <summary>
        /// Dots per inch of the label printers: width and height are printer dots.
        /// </summary>
        private const float Dpi = 203f;

        /// <summary>
        /// EAN-13 条码；不是 EAN-13 的码抛出异常
        /// </summary>
        public static Bitmap Generate2(string code, int width, int height)
        {
            return Generate2_Format(code, width, height, BarcodeFormat.EAN_13);
        }

        public static Bitmap Generate2_Format(string code, int width, int height, BarcodeFormat format)
        {
            BarcodeWriter writer = new BarcodeWriter();
            writer.Format = format;
            writer.Options = new EncodingOptions { Width = width, Height = height };
            Bitmap image = writer.Write(code);
            image.SetResolution(Dpi, Dpi);
            return image;
        }
    }
}
