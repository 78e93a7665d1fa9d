/*
 * Computes the MD5 digest of a string's UTF-8 bytes and returns it as lowercase hex.
 */
using System.Security.Cryptography;
using System.Text;

namespace EvmeTor.Market.Common.Util
{
    public static class EncryptUtils
    {
        /// <summary>
        /// UTF-8 文本的 MD5, 32 位小写十六进制.
        /// </summary>
        public static string MD5Encrypt(string text)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                // Null input is hashed as an empty string, so null and "" give the same digest.
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                {
                    // Each of the 16 digest bytes becomes two lowercase hex digits, giving 32
                    // characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
