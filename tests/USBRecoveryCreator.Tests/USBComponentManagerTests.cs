using System.IO;
using USBRecoveryCreator.Utilities;
using Xunit;

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The CRC that manual files are checked against (the rest of USBComponentManager needs a Windows disk).
    /// </summary>
    public class USBComponentManagerTests
    {
        /// <summary>
        /// 0xBB3D is the CRC-16/ARC check value of "123456789"; an empty file gives the initial
        /// value 0.
        /// </summary>
        [Theory]
        [InlineData("123456789", 0xBB3DUL)]
        [InlineData("", 0UL)]
        public void GenerateFileInformationIsCrc16Arc(string content, ulong crc)
        {
            string path = Path.GetTempFileName();
            System.IO.File.WriteAllText(path, content);
            try
            {
                Assert.Equal(crc, USBComponentManager.GenerateFileInformation(path, false));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
