// Stand-in for SevenZipSharp's SevenZip.ArchiveFileInfo (SevenZipSharp is not served on NuGet).
namespace SevenZip
{
    /// <summary>
    /// An entry of an archive, as SevenZipExtractor.ArchiveFileData lists it.
    /// </summary>
    public struct ArchiveFileInfo
    {
        #region Properties
        /// <summary>
        /// Path of the entry inside the archive.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// True when the entry is a folder.
        /// </summary>
        public bool IsDirectory { get; set; }
        #endregion
    }
}
