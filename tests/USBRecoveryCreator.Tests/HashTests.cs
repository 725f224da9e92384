using System.IO;
using USBRecoveryCreator.Utilities;
using Xunit;

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The MD5, SHA-256 and CRC values that recovery files are checked against.
    /// </summary>
    public class HashTests
    {
        [Fact]
        public void FileHashesMatchTheMetaFormat()
        {
            string path = Path.GetTempFileName();
            // Without an encoding, WriteAllText writes UTF-8 with no byte-order mark, so the file
            // holds exactly the three bytes that the expected hashes are for.
            System.IO.File.WriteAllText(path, "usb");
            try
            {
                Assert.Equal("62ed973d963913bb55111a7b8116ace1", new MD5Cryptography().GetFileMD5Hash(path));
                Assert.Equal("04b961957b4302de0ec524dd4d50749faea13f0d189721daf44dc67e0c88490d", new SHA256Cryptography().sha256_hash(path));
                // CRC-16/ARC 0x3B5, padded to the four digits the META holds.
                Assert.Equal("03B5", new MD5Cryptography().GenerateCRCHash(path));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
