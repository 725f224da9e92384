using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// MD5 and CRC values of recovery files, as the META file holds them.
    /// </summary>
    public class MD5Cryptography
    {
        /// <summary>
        /// MD5 of a file.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <returns>Lower-case hex.</returns>
        public string GetFileMD5Hash(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5, path);
            }
        }

        /// <summary>
        /// CRC-16 of a file (USBComponentManager.GenerateFileInformation).
        /// </summary>
        /// <param name="path">The file.</param>
        /// <returns>Four upper-case hex digits.</returns>
        public string GenerateCRCHash(string path)
        {
            // ToString("X") drops leading zeros, so a CRC of 0xA1 gives "A1"; PadLeft puts the
            // zeros back up to Constants.CRCLength digits.
            return USBComponentManager.GenerateFileInformation(path, false).ToString("X", CultureInfo.InvariantCulture).PadLeft(Constants.CRCLength, '0');
        }

        /// <summary>
        /// Hashes a file and returns the lower-case hex of the hash.
        /// </summary>
        /// <param name="algorithm">The hash algorithm.</param>
        /// <param name="path">The file.</param>
        /// <returns>Lower-case hex.</returns>
        internal static string ToHex(HashAlgorithm algorithm, string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                // BitConverter.ToString gives upper-case byte pairs joined by dashes. Removing the
                // dashes and lower-casing gives the plain form: 32 characters for the 16-byte MD5.
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
