/*
 * Turns text into compressed, AES-encrypted bytes and back. Encrypt runs the text's UTF-8 bytes
 * through GZip and then a CBC cipher with PKCS7 padding. Decrypt reverses the chain. Both build a
 * fresh cipher from the same fixed key string on every call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Rhino.ZalriTra.Services
{
    public static class WorkoutEncryptService
    {
		static string key = "YOUR_AES_KEY_16B";

        /// <summary>
        /// The key string's UTF-8 bytes are cut or zero-filled to 16: a 20-byte key keeps its first
        /// 16 bytes, a 10-byte key ends in 6 zero bytes, and the same array serves as both Key and
        /// IV.
        /// </summary>
        static SymmetricAlgorithm CreateAlgorithm()
        {
            SymmetricAlgorithm algorithm = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
            };

            //密码转换为字节
            var keyBytes = Encoding.UTF8.GetBytes(key);

            //初始化指定长度的密码数组
            var bytes = new byte[16];

            //密码不足位数的补充
            var count = keyBytes.Length;
            if (count > bytes.Length)
                count = bytes.Length;
            Array.Copy(keyBytes, bytes, count);

            //初始化密钥与向量
            algorithm.Key = bytes;
            algorithm.IV = bytes;
            return algorithm;
        }

        public static byte[] Encrypt(string text)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(text);
            using (var ms = new MemoryStream())
            {
                using (var sc = new CryptoStream(ms, CreateAlgorithm().CreateEncryptor(), CryptoStreamMode.Write))
                {
                    using (var buffStream = new GZipStream(sc, CompressionMode.Compress))
                    {
                        buffStream.Write(plainBytes, 0, plainBytes.Length);
                    }
                }
                // ToArray runs after both inner streams are disposed, which flushes the GZip
                // trailer and the padded final cipher block; read any earlier, the output would be
                // cut short.
                return ms.ToArray();
            }
        }
        public static string Decrypt(byte[] crypted)
        {
            // Empty input returns an empty string without attempting decryption.
            if (crypted.Length == 0)
                return "";

            using (var ms = new MemoryStream(crypted))
            {
                using (var sc = new CryptoStream(ms, CreateAlgorithm().CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var dc = new GZipStream(sc, CompressionMode.Decompress))
                    {
                        using (var resultStream = new MemoryStream())
                        {
                            // Decompressed bytes are copied in 8192-byte chunks until Read returns
                            // 0.
                            byte[] buffer = new byte[0x2000];
                            int count;
                            while ((count = dc.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                resultStream.Write(buffer, 0, count);
                            }
                            return Encoding.UTF8.GetString(resultStream.ToArray());
                        }
                    }
                }
            }
        }


    }
}
