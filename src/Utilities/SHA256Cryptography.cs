using System.Security.Cryptography;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// SHA-256 values of recovery files, as the META file holds them.
    /// </summary>
    public class SHA256Cryptography
    {
        /// <summary>
        /// SHA-256 of a file.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <returns>Lower-case hex.</returns>
        public string sha256_hash(string path)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return MD5Cryptography.ToHex(sha256, path);
            }
        }
    }
}
