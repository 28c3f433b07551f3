using System;
using System.Linq;
using System.Security.Cryptography;

namespace Beltezo.FrameWork.Encode
{
    /// <summary>
    /// The digital envelope of the citizen-health upload: the data encrypted under a random 128-bit
    /// key (AES-128), and that key encrypted under the key file (AES-128 with the MD5 of the file's
    /// bytes), each as Base64 of the random IV followed by the cipher text.
    /// </summary>
    public static class XMHealthEncode
    {
        /// <summary>Fills the buffer with a random key.</summary>
        public static void GenerateKey128(byte[] key)
        {
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
        }

        /// <summary>encodedData gets the data encrypted under key; encodedKey gets key encrypted under the key file.</summary>
        public static void CDEEHelper(byte[] data, byte[] key, byte[] keyFile, ref string encodedData, ref string encodedKey)
        {
            encodedData = Encrypt(key, data);
            using (MD5 md5 = MD5.Create())
            {
                encodedKey = Encrypt(md5.ComputeHash(keyFile), key);
            }
        }

        private static string Encrypt(byte[] key, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
                }
            }
        }
    }
}
