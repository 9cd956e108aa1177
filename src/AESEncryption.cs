#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Windows.Threading;
#endregion

namespace dalviLia
{
    /// <summary>
    /// Wraps AES in CBC mode with PKCS7 padding; the same key and IV must be passed to Decrypt as
    /// were used in Encrypt.
    /// </summary>
    class AESEncryption
    {
        /// <summary>
        /// Generate a random number and store it in ARRAY of BYTE
        /// </summary>
        public byte[] GenerateRandomNumber(int length)
        {
            // Fills a buffer from the system cryptographic generator, suitable for keys (16, 24 or
            // 32 bytes) and IVs (16 bytes).
            using (RNGCryptoServiceProvider randomNumberGenerator
                = new RNGCryptoServiceProvider())
            {
                byte[] randomNumber = new byte[length];
                randomNumberGenerator.GetBytes(randomNumber);
                return randomNumber;
            }
        }
        
        /// <summary>
        /// encrypt the string using AES algorithem and return the result as ARRAY of BYTE 
        /// </summary>
        public byte[] Encrypt(byte[] dataToEncrypt, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
            {
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or these setters throw.
                AES.Key = key;
                AES.IV = iv;

                using (MemoryStream ms = new MemoryStream())
                using (ICryptoTransform encryptor = AES.CreateEncryptor())
                using (var cs = new CryptoStream(ms, encryptor,
                      CryptoStreamMode.Write))
                {
                    cs.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                    // Writes the last padded block; without it ms lacks the final 16 bytes. Output
                    // is always rounded up to the next 16, so 20 bytes give 32 and 32 give 48.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypt the encrypted string using AES algorithem and then return the result using ARRAY of BYTE
        /// </summary>
        public byte[] Decrypt(byte[] dataToDecrypt, byte[] key, byte[] IV)
        {
            using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
            {
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                AES.Key = key;
                AES.IV = IV;
                using (MemoryStream ms = new MemoryStream())
                using (ICryptoTransform decryptor = AES.CreateDecryptor())
                using (var cs = new CryptoStream(ms, decryptor,
                      CryptoStreamMode.Write))
                {
                    cs.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                    // A wrong key or IV or a damaged ciphertext fails the padding check here and
                    // throws CryptographicException.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }
    }
}
