/*
 * Encrypts a string with AES using 128-bit blocks, ECB mode and PKCS7 padding, and returns the
 * ciphertext as uppercase hexadecimal. Encrypt decodes the key from Base64, writes the UTF-8 bytes
 * of the text through a CryptoStream into a MemoryStream and passes the collected bytes to
 * ToHexString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Debug = Midavex.Base.KGDebug;

namespace Midavex.Impl.Common 
{
    public class NZAES256
    {
        public static string Encrypt(string clearText, string key)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Mode = CipherMode.ECB;
            rijndaelManaged.Padding = PaddingMode.PKCS7;
            // The decoded key must be 16, 24 or 32 bytes long or the Key setter throws; a string
            // that is not Base64 throws a FormatException first.
            rijndaelManaged.Key = Convert.FromBase64String(key);
            rijndaelManaged.IV = new byte[16];

            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);
            byte[] encrypted = null;
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(clearText);
                    csEncrypt.Write(bytes, 0, bytes.Length);
                }
                // ToArray comes after the inner using ends, because disposing the CryptoStream
                // writes the final padded block; with PKCS7 a 5-byte text yields 16 bytes and a
                // 16-byte text yields 32.
                encrypted = msEncrypt.ToArray();
            }

            string result = ToHexString(encrypted);
            return result;
        }

        static byte[] FromHexString(string hexString)
        {
            var bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        static string ToHexString(byte[] byteArray)
        {
            var result = new StringBuilder(byteArray.Length * 2);
            foreach (var b in byteArray)
                result.AppendFormat("{0:x2}", b);
            // Each byte becomes two lowercase digits that are then uppercased, so a byte of 10
            // appears as "0A" and the output is twice the input length.
            return result.ToString().ToUpper();
        }
    }
}
