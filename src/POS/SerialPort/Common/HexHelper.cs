/*
 * Converts bytes to a lowercase, space-separated hex string, and parses a continuous hex string
 * back into bytes that are decoded as text, UTF-8 by default.
 */
using System;
using System.Linq;
using System.Text;

namespace POS.SerialPort.Common
{
    public static class HexHelper
    {
        //   将字节数组转换为显示十六进制值的字符串  
        public static string ByteToHexStr(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
                builder.AppendFormat("{0:x2}", b) .Append(" ");
            return builder.ToString();

        }
        //Hex转中文
        public static string GetChsFromHex(string hex, Encoding encoding = null)
        {
            #region 验证Hex值的合法性.

            if (hex == null)
            {
                throw new ArgumentNullException("hex");
            }
            // Each byte needs two digits, so odd lengths are rejected; spaced output from
            // ByteToHexStr must have its spaces removed first, as HongHaiACS does by joining
            // tokens.
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("hex is not a valid number!", "hex");
            }

            #endregion

            #region 验证编码格式(不支持Unicode编码).

            if (encoding == null)
            {
                encoding = System.Text.Encoding.UTF8; //默认UTF-8.
            }

            #endregion

            #region 正式开始转换.

            // An empty hex string gives zero bytes and so returns "".
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                try
                {
                    // HexNumber accepts digits in either case; a bad pair such as "zz" is rethrown
                    // as ArgumentException.
                    bytes[i] = byte.Parse(hex.Substring(i * 2, 2),
                   System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    throw new ArgumentException("hex is not a valid hex number!", "hex");
                }
            }

            return encoding.GetString(bytes);

            #endregion
        }


    }
}
