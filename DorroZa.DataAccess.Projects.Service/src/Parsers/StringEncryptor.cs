/*
 * Encrypts strings with AES under a key and IV fixed at construction, returning Base64 ciphertext
 * inside an EncryptedString. Decrypt reverses Encrypt and must use the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DorroZa.DataAccess.Projects.Service.Parsers
{
    public class StringEncryptor : IStringEncryptor
    {
        /// <summary>
        /// The arrays are kept as given and must be valid AES key and block sizes, or
        /// CreateEncryptor and CreateDecryptor will throw.
        /// </summary>
        public StringEncryptor(byte[] cryptoKey, byte[] cryptoInitializationVector)
        {
            m_cryptoKey = cryptoKey;
            m_cryptoInitializationVector = cryptoInitializationVector;
        }

        public EncryptedString Encrypt(string clearText)
        {
            using (var aes = new AesManaged())
            {
                using (var encryptor = aes.CreateEncryptor(m_cryptoKey, m_cryptoInitializationVector))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer also closes the CryptoStream, which writes the
                            // final padded block; reading the MemoryStream before this point would
                            // give truncated ciphertext.
                            using (var sw = new StreamWriter(cryptoStream))
                            {
                                sw.Write(clearText);
                            }
                            // MemoryStream.ToArray still returns the buffer after the stream has
                            // been closed by the nested disposals.
                            return new EncryptedString {CipherText = System.Convert.ToBase64String(memoryStream.ToArray(), Base64FormattingOptions.None)};
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt: the Base64 text is decoded, streamed through the AES decryptor, and
        /// read back as a whole string.
        /// </summary>
        public string Decrypt(EncryptedString cipherText)
        {
            using (var aes = new AesManaged())
            {
                using (var decryptor = aes.CreateDecryptor(m_cryptoKey, m_cryptoInitializationVector))
                {
                    using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(cipherText.CipherText)))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (var sr = new StreamReader(cryptoStream))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        private readonly byte[] m_cryptoKey;
        private readonly byte[] m_cryptoInitializationVector;
    }
}
