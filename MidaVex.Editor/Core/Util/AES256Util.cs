/*
 * Encrypts and decrypts UTF-8 strings with AES, and TryGetKeyAndIV turns a seed into the key and
 * IV that both other methods take; the same seed must be used on both sides to read the bytes
 * back.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MidaVex.Editor.Core.Util
{
    /// <summary>AES-256 (CBC, PKCS7) of strings, with the key and IV derived from a seed.</summary>
    internal static class AES256Util
    {
        public static bool TryGetKeyAndIV(string seed, out byte[] key, out byte[] iv)
        {
            key = null;
            iv = null;
            // A null or empty seed gives false, with both outputs left null.
            if (string.IsNullOrEmpty(seed))
                return false;

            // SHA-256 of the seed's UTF-8 bytes gives 32 bytes, the AES-256 key size; the IV
            // reuses its first 16 bytes, the AES block size, so one seed always yields the same
            // pair.
            using (var sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
            }
            iv = new byte[16];
            Array.Copy(key, iv, iv.Length);
            return true;
        }

        public static byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }

        public static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
                }
            }
        }
    }
}
