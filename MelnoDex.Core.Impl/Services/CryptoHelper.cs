/*
 * Encrypts a string to AES bytes and decrypts such bytes back to a string, using a caller-supplied
 * key and an optional IV with AesManaged's default mode and padding. The ciphertext carries no IV,
 * so decryption needs the same key and IV that encryption used.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelnoDex.Core.Impl.Services
{
    public class CryptoHelper
    {
         /// <summary>
         /// Empty text is rejected with the same exception as null. The StreamWriter encodes the
         /// text as UTF-8 before encryption.
         /// </summary>
         public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            byte[] encrypted;
            using (var aesAlg = new AesManaged())
            {
                
                // Assigning Key after KeySize makes the key's own length the key size, and a
                // length AES does not accept throws on assignment.
                aesAlg.BlockSize = 128;
                aesAlg.KeySize = 256;
                aesAlg.Key = Key;
                
                if (IV == null)
                {
                    // With no IV given, a random one is generated for this call only.
                    aesAlg.GenerateIV();
                }
                else
                {
                    aesAlg.IV = IV;
                }

                var encryptor = aesAlg.CreateEncryptor();
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                            swEncrypt.Flush();
                            // FlushFinalBlock writes the padded last block before ToArray reads
                            // the stream. Without it the result would lack that block, because
                            // ToArray runs before the CryptoStream is disposed.
                            csEncrypt.FlushFinalBlock();
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;

        }
       
        /// <summary>
        /// Reverses EncryptStringToBytes when given the same key and IV. The CryptoStream strips
        /// the padding and the StreamReader decodes the bytes back to text.
        /// </summary>
        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            string plaintext = null;
            using (var aesAlg = new AesManaged())
            {
               
                aesAlg.BlockSize = 128;
                aesAlg.KeySize = 256;
                aesAlg.Key = Key;
                if (IV == null)
                {
                    aesAlg.GenerateIV();
                }
                else
                {
                    aesAlg.IV = IV;
                }

                var decryptor = aesAlg.CreateDecryptor();
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}
