/*
 * Encrypts and decrypts strings with Rijndael and returns the ciphertext as Base64. Both methods
 * derive the key and IV the same way, from the shared secret and a fixed salt through
 * Rfc2898DeriveBytes (PBKDF2). Text encrypted with a given secret therefore decrypts only with
 * that same secret.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ZalteVan.DORVADEX.Crypto {
    public class StringCrypto {
        private static byte[] _salt = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public static string EncryptStringAes(string plainText, string sharedSecret) {
            // Empty strings are rejected too, not just null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;                       
            RijndaelManaged aesAlg = null; 

            try {

                var key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                aesAlg = new RijndaelManaged();
                // With the default 256-bit key and 128-bit block, this takes 32 key bytes and then
                // the next 16 bytes as the IV from one derived stream. The two GetBytes calls must
                // stay in this order in both methods.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream()) {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                        // Disposing the writer closes the CryptoStream, which writes the final
                        // padded block. ToArray is read only after that, so the output is
                        // complete.
                        using (var swEncrypt = new StreamWriter(csEncrypt)) {
                            swEncrypt.Write(plainText);
                        }
                    }

                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally {                
                // Clear runs even when encryption throws, which releases the algorithm object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }


            return outStr;
        }

        public static string DecryptStringAes(string cipherText, string sharedSecret) {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            RijndaelManaged aesAlg = null;
            String plaintext = null;

            try {

                var key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                aesAlg = new RijndaelManaged();
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Input that is not Base64 throws FormatException here. A wrong secret usually
                // fails the padding check while reading.
                var cipher = Convert.FromBase64String(cipherText);

                using (var msDecrypt = new MemoryStream(cipher)) {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                        using (var srDecrypt = new StreamReader(csDecrypt)) {

                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally {                
                if (aesAlg != null)
                    aesAlg.Clear();
            }


            return plaintext;
        }
    }
}
