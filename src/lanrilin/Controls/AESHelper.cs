/*
 * Encrypts and decrypts strings with Rijndael in ECB mode and PKCS7 padding, giving Base64 text,
 * and also offers a reversible character shift. The one-argument Encrypt and Decrypt overloads
 * pass the built-in key to the two-argument ones. Text encrypted by either overload decrypts with
 * the other as long as the keys match. StringEncoding and StringDecoding undo each other and do
 * not touch the cipher methods.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace lanrilin.Controls
{
    public class AESHelper
    {
        /// <summary>
        /// 密钥
        /// </summary>
        private const string PublicKey = "1234567890123456";
        private const string Iv = "abcdefghijklmnop";

        public static string Encrypt(string str)
        {
            return Encrypt(str, PublicKey);
        }

        public static string Decrypt(string str)
        {
            return Decrypt(str, PublicKey);
        }

        /// <summary>
        /// The key's UTF-8 bytes become the cipher key, so the key must encode to 16, 24 or 32
        /// bytes or the Key assignment throws. PKCS7 pads up to the next 16-byte block. A 5-byte
        /// input gives 16 bytes of ciphertext, which is 24 Base64 characters, and an empty string
        /// still yields one full padding block.
        /// </summary>
        public static string Encrypt(string str, string key)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rDel.IV = System.Text.Encoding.UTF8.GetBytes(Iv);
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// The input must be valid Base64 or FromBase64String throws FormatException. A key other
        /// than the one used to encrypt normally fails at padding removal with a
        /// CryptographicException.
        /// </summary>
        public static string Decrypt(string str, string key)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Convert.FromBase64String(str);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rDel.IV = System.Text.Encoding.UTF8.GetBytes(Iv);
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// 转换单字符数字
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string StringEncoding(string pwd = "1234567890123456")
        {
            char[] charpassword = pwd.ToCharArray();
            string s = "";
            for (int i = 0; i < charpassword.Length; i++)
            {
                // Adds 3 to each UTF-16 code unit, so "12" becomes "45". A character above U+FFFC
                // overflows and Convert.ToChar throws OverflowException.
                charpassword[i] = Convert.ToChar(charpassword[i] + 3);
                s += charpassword[i].ToString();
            }
            return s;
        }

        /// <summary>
        /// 包含转换后的字符串转换为原始的字符
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string StringDecoding(string pwd = "1234567890123456")
        {
            char[] charpassword = pwd.ToCharArray();
            string s = "";
            for (int i = 0; i < charpassword.Length; i++)
            {
                // Subtracts 3 to undo StringEncoding. A character below U+0003 goes negative and
                // Convert.ToChar throws OverflowException.
                charpassword[i] = Convert.ToChar(charpassword[i] - 3);
                s += charpassword[i].ToString();
            }
            return s;
        }
    }
}
