namespace DorroZa.DataAccess.Projects.Service.Parsers
{
    /// <summary>
    /// Service which can encrypt and decrypt strings and prepend an initialization vector to the returned string.
    /// </summary>
    public interface IStringEncryptor
    {
        /// <summary>
        /// Encrypts a clear text string using an implementation-specific algorithm and prepends an initialization vector and encryption type marker.
        /// </summary>
        /// <param name="clearText">String to be encrypted.</param>
        /// <returns>Encrypted string.</returns>
        EncryptedString Encrypt(string clearText);

        /// <summary>
        /// Decrypts a cipher text, stripping the intialization vector and encryption type marker off before decrypting.
        /// </summary>
        /// <param name="cipherText">Cipher text.</param>
        /// <returns>Clear text.</returns>
        string Decrypt(EncryptedString cipherText);
    }
}
