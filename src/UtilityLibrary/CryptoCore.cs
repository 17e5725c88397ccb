using System;
using System.Security.Cryptography;
using System.Text;

namespace UtilityLibrary
{
    public static class CryptoCore
    {
        private const string DEFAULT_KEY = "UtilityLibrary.CryptoCore";

        // AES with the key and the IV derived from key (the default key when null), so the same
        // text and key always give the same Base64 text. Null with msg set on failure.
        public static string Encrypt(string text, ref string msg, string key)
        {
            try
            {
                using (SHA256 sha = SHA256.Create())
                using (Aes aes = Aes.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? DEFAULT_KEY));
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(hash, iv, iv.Length);
                    aes.Key = hash;
                    aes.IV = iv;
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    using (ICryptoTransform enc = aes.CreateEncryptor())
                    {
                        return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
                    }
                }
            }
            catch (Exception exp)
            {
                msg = exp.Message;
                return null;
            }
        }
    }
}
