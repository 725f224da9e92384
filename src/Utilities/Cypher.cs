using System;
using System.Text;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Decodes the encrypted archive password that a META file holds in File.Key.
    /// </summary>
    public class Cypher
    {
        /// <summary>
        /// Decodes a File.Key: Base64 of the IV-prefixed AES-CBC ciphertext of the UTF-8 password.
        /// </summary>
        /// <param name="key">The File.Key value.</param>
        /// <returns>The archive password; empty for an empty key.</returns>
        public string decode(string key)
        {
            if (key.Length == 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(AESCryptography.Decrypt(Convert.FromBase64String(key)));
        }
    }
}
