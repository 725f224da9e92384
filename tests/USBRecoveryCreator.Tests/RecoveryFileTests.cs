/*
 * Decrypts META files with AESCryptography.DecryptContent and deserializes them through
 * RecoveryParser.XMLDeserialize<DDM>. It decodes archive keys with Cypher and reads .lst listings
 * with RecoveryParser.ParseLST. The garbled-META test points the static Constants.logDirectory at
 * a fresh temp folder and reads the log written there. The assembly attribute turns off parallel
 * runs so no other test sees the swapped value while it is in place.
 */
using System;
using System.IO;
using System.Linq;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The META (.rmf) and .lst files that a recovery USB key is written and checked from.
    /// </summary>
    public class RecoveryFileTests
    {
        private static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void MetaFileIsDecryptedAndReadIntoPartitionsAndFiles()
        {
            DDM ddm = RecoveryParser.XMLDeserialize<DDM>(AESCryptography.DecryptContent(Data("sample.rmf")));

            Assert.Equal(new[] { 1, 2 }, ddm.Recovery.PartitionList.Select(x => x.ID));
            Assert.Equal(new[] { "FAT32", "NTFS" }, ddm.Recovery.PartitionList.Select(x => x.Format));
            Assert.Equal(0, ddm.Recovery.PartitionList[1].Size);
            Assert.Equal(new[] { "recovery.7z", "drivers.iso" }, ddm.Recovery.FileList.Select(x => x.Name));
            Assert.Equal(@"\DRIVERS", ddm.Recovery.FileList[1].CopyPath);
            Assert.Equal(4096.5, ddm.Recovery.FileList[1].Size);
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", ddm.Recovery.FileList[0].ISOLevelMD5);
            // A META without manual files still yields an empty ManualFileList, not null.
            Assert.Empty(ddm.Recovery.ManualFileList);
        }

        [Fact]
        public void GarbledMetaFileYieldsNoRecoveryAndIsLogged()
        {
            string logDirectory = Constants.logDirectory;
            // The random folder does not exist yet, so the test also needs Logger to create it
            // when writing.
            Constants.logDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                DDM ddm = RecoveryParser.XMLDeserialize<DDM>(AESCryptography.DecryptContent(Data("garbled.rmf")));

                // A failed deserialization does not throw. XMLDeserialize returns null and writes
                // the error to the log instead.
                Assert.Null(ddm);
                Assert.Contains("Deserialization of data failed", System.IO.File.ReadAllText(Path.Combine(Constants.logDirectory, Logger.LogFileName)));
            }
            finally
            {
                // Restoring the value in finally keeps later tests logging to the real folder even
                // if an assertion fails.
                Constants.logDirectory = logDirectory;
            }
        }

        [Fact]
        public void ArchiveKeyDecodesToItsPasswordAndEmptyKeyToNone()
        {
            Assert.Equal("secret", new Cypher().decode("GDlrQeCDdmR51C74wUKPiQxJfG2glkc/I1FR8aZBq9R="));
            // An empty key decodes to an empty string rather than failing.
            Assert.Equal(string.Empty, new Cypher().decode(string.Empty));
        }

        [Fact]
        public void LstFileListsPathsWithTheirMD5()
        {
            var entries = RecoveryParser.ParseLST(Data("sample.lst"));

            Assert.Equal(new[] { @"\SOURCES\BOOT.WIM", @"\EFI\BOOT\BOOTX64.EFI" }, entries.Select(x => x.Name));
            Assert.Equal("92eb5ffee6ae2fec3ad71c777531578f", entries[1].FileLevelMD5);
            Assert.All(entries, x => Assert.Equal("Invalid", x.IsFileLevelMD5Valid));
        }

        [Fact]
        public void LstFileWithMissingAttributeYieldsEmptyList()
        {
            // One missing attribute empties the whole result, instead of skipping that entry or
            // throwing.
            Assert.Empty(RecoveryParser.ParseLST(Data("broken.lst")));
        }
    }
}
