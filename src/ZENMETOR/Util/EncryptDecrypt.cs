using System;
using System.Security.Cryptography;
using System.Text;

namespace ZENMETOR.Util
{
    /// <summary>Stored secrets (card numbers, passwords): Base64 of TripleDES-ECB with the MD5 of the key.</summary>
    public static class EncryptDecrypt
    {
        /// <summary>A secret stored in the shop configuration (e.g. the mail password), with this terminal's SECRET_KEY setting.</summary>
        public static string GetDecryptText(string value)
        {
            return DecryptString(value, TerminalSettings.Get("SECRET_KEY"));
        }

        public static string DecryptString(string value, string key)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (TripleDES des = TripleDES.Create())
                {
                    des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                    des.Mode = CipherMode.ECB;
                    byte[] data = Convert.FromBase64String(value);
                    return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                return value;
            }
        }
    }
}
