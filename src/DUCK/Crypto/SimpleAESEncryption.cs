/*
 * Encrypts and decrypts UTF-8 text with AES. The password becomes the key bytes directly, and a
 * random IV travels beside the ciphertext, both as Base64. Encrypt returns the two strings in a
 * struct. Either Decrypt overload needs that same IV and password, and both sides build the key
 * through ConvertToKeyBytes so the keys match.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DUCK.Crypto
{
    public static class SimpleAESEncryption
    {
        public struct AESEncryptedText
        {
            public string IV;
            public string EncryptedText;
        }

        public static AESEncryptedText Encrypt(string plainText, string password)
        {
            using (var aes = Aes.Create())
            {
                // A fresh IV on each call makes the same text and password encrypt to different
                // output, so the IV must be kept with the result.
                aes.GenerateIV();
                aes.Key = ConvertToKeyBytes(aes, password);
                var data = Encoding.UTF8.GetBytes(plainText);
                var encrypted = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                AESEncryptedText encryptedText = new AESEncryptedText();
                encryptedText.IV = Convert.ToBase64String(aes.IV);
                encryptedText.EncryptedText = Convert.ToBase64String(encrypted);
                return encryptedText;
            }
        }

        public static string Decrypt(AESEncryptedText encryptedText, string password)
        {
            return Decrypt(encryptedText.EncryptedText, encryptedText.IV, password);
        }

        public static string Decrypt(string encryptedText, string iv, string password)
        {
            using (var aes = Aes.Create())
            {
                // Malformed Base64 in either input throws FormatException here, before any
                // decryption is attempted.
                byte[] vectorBytes = Convert.FromBase64String(iv);
                byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
                var result = aes.CreateDecryptor(ConvertToKeyBytes(aes, password), vectorBytes).TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// GenerateKey is called only to learn the algorithm's key length, and the random key it
        /// makes is not returned. The password's UTF-8 bytes are then zero-padded or cut to that
        /// length. For example, a 5-byte password with a 32-byte key gives those 5 bytes followed
        /// by 27 zero bytes, and a 40-byte password keeps only its first 32.
        /// </summary>
        private static byte[] ConvertToKeyBytes(SymmetricAlgorithm algorithm, string password)
        {
            algorithm.GenerateKey();
            var keyBytes = Encoding.UTF8.GetBytes(password);
            var keyLength = algorithm.Key.Length;

            if (keyBytes.Length != keyLength)
            {
                var keyCorrected = new byte[keyLength];
                Array.Copy(keyBytes, keyCorrected, Math.Min(keyBytes.Length, keyCorrected.Length));
                keyBytes = keyCorrected;
            }
            return keyBytes;
        }
    }
}
