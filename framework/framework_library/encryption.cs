using System;
using System.Security.Cryptography;
using System.Text;

namespace framework_library
{
    /// <summary>AES-256 keyed by the SHA-256 of the key string; the IV also comes from the key,
    /// so the same value always gives the same text (stored passwords are compared that way).</summary>
    public class encryption
    {
        private readonly byte[] key;
        private readonly byte[] iv = new byte[16];

        public encryption(string keyString)
        {
            using (SHA256 sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyString ?? ""));
                Array.Copy(sha.ComputeHash(Encoding.UTF8.GetBytes("iv:" + keyString)), iv, 16);
            }
        }

        /// <summary>The value encrypted, as base64.</summary>
        public string encryptValue(string value)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(key, iv))
            {
                byte[] plain = Encoding.UTF8.GetBytes(value ?? "");
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
