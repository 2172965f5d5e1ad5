/*
 * Converts between images and Base64 text. Images are always encoded as PNG, and decoding accepts
 * any format Image.FromStream can read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace lanrilin.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// 图片转为PNG的Base64字符串
        /// </summary>
        public static string ToBase64(this Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Base64字符串转为图片(流随图片保留,不关闭)
        /// </summary>
        public static Image Base64StringToImage(this string base64)
        {
            // GDI+ needs the source stream alive for as long as the image exists, so the
            // MemoryStream is not disposed here.
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
        }
    }
}
