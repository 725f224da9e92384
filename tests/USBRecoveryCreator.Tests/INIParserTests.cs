/*
 * Reads INI files from the Data folder through INIParser.ParseINI and checks the DDM it builds.
 * The sample fills the partition, file and manual-file lists. An absent file raises
 * FileNotFoundException. A file with no partitions gives null, and an unknown section is passed
 * over. The tests only read files and share no state.
 */
using System;
using System.IO;
using System.Linq;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using Xunit;

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The INI file of the command line (/i:), read into a DDM.
    /// </summary>
    public class INIParserTests
    {
        /// <summary>
        /// Resolves a name against the Data folder under the test run's base directory, so the
        /// files are found no matter which folder the tests are started from.
        /// </summary>
        private static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void SampleIniIsReadIntoPartitionsFilesAndManualFiles()
        {
            DDM ddm = INIParser.ParseINI(Data("sample.ini"));

            Assert.Equal(new[] { 1, 2 }, ddm.Recovery.PartitionList.Select(x => x.ID));
            Assert.Equal(new[] { "FAT32", "NTFS" }, ddm.Recovery.PartitionList.Select(x => x.Format));
            Assert.Equal(new[] { "BOOT", "RECOVERY" }, ddm.Recovery.PartitionList.Select(x => x.Label));
            Assert.Equal(new[] { 1024.0, 0.0 }, ddm.Recovery.PartitionList.Select(x => x.Size));

            Assert.Equal(new[] { "recovery.7z", "drivers.iso" }, ddm.Recovery.FileList.Select(x => x.Name));
            Assert.Equal(2048.5, ddm.Recovery.FileList[0].Size);
            Assert.Equal("c2VjcmV0", ddm.Recovery.FileList[0].Key);
            Assert.Equal(1, ddm.Recovery.FileList[1].Copy);
            Assert.Equal(@"\DRIVERS", ddm.Recovery.FileList[1].CopyPath);
            Assert.Equal("92eb5ffee6ae2fec3ad71c777531578f", ddm.Recovery.FileList[1].ISOLevelMD5);
            // Text fields that a line leaves out read as empty.
            Assert.Equal(string.Empty, ddm.Recovery.FileList[1].CheckSHA);
            // Assert.Single fails unless there is exactly one FileContent, and it returns that one
            // for the field checks.
            FileContent content = Assert.Single(ddm.Recovery.FileList[0].FileContentList);
            Assert.Equal(@"\sources\install.wim", content.Path);
            Assert.Equal("MB", content.SType);
            // A file with no content lines still gets a non-null empty list, since Assert.Empty
            // would throw on null.
            Assert.Empty(ddm.Recovery.FileList[1].FileContentList);

            ManualFile manualFile = Assert.Single(ddm.Recovery.ManualFileList);
            Assert.Equal("aod.txt", manualFile.Name);
            Assert.Equal(@"\RECOVERY", manualFile.Copypath);
            Assert.Equal(2, manualFile.Partition);
            Assert.Equal("W11", manualFile.OsTag);
            Assert.Equal(string.Empty, manualFile.CheckSha);
            // The semicolon, the equals sign and the bare \n all survive inside FContent, so the
            // parser does not treat them as separators in this field.
            Assert.Equal("line 1;a=b\nline 2", manualFile.FContent);
        }

        [Fact]
        public void MissingIniThrowsFileNotFound()
        {
            // ParseINI lets the missing-file error propagate instead of returning null.
            Assert.Throws<FileNotFoundException>(() => INIParser.ParseINI(Data("missing.ini")));
        }

        [Fact]
        public void IniWithoutPartitionsYieldsNoDDM()
        {
            // Without partitions ParseINI returns no DDM at all, rather than an empty one.
            Assert.Null(INIParser.ParseINI(Data("nopartitions.ini")));
        }

        [Fact]
        public void UnknownSectionIsSkippedWithoutReadingItsLines()
        {
            DDM ddm = INIParser.ParseINI(Data("unknownsection.ini"));

            Assert.NotNull(ddm);
            // Only the partition from the known section is kept, and lines under the unknown
            // section add nothing.
            Partition partition = Assert.Single(ddm.Recovery.PartitionList);
            Assert.Equal("BOOT", partition.Label);
        }
    }
}
