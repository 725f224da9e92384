using System.Collections.Generic;

namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// A recovery file of a META file or a download.
    /// </summary>
    public class File
    {
        /// <summary>
        /// File name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Folder on the USB key the file is copied or extracted to.
        /// </summary>
        public string CopyPath { get; set; }

        /// <summary>
        /// MD5 (or CRC/SHA-256) of the whole file.
        /// </summary>
        public string ISOLevelMD5 { get; set; }

        /// <summary>
        /// SHA-256 of the whole file.
        /// </summary>
        public string CheckSHA { get; set; }

        /// <summary>
        /// Encrypted password of the archive.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Download address.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Unit of Size.
        /// </summary>
        public string SType { get; set; }

        /// <summary>
        /// Files inside the archive or image.
        /// </summary>
        public List<FileContent> FileContentList { get; set; } = new List<FileContent>();

        /// <summary>
        /// Whether the file was already validated.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// ID of the partition the file goes to.
        /// </summary>
        public int Partition { get; set; }

        /// <summary>
        /// 0 = extract the archive, otherwise copy the file as it is.
        /// </summary>
        public int Copy { get; set; }

        /// <summary>
        /// 1 = ISO image, 0 = other file.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Size in KB.
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// Download state of the file.
        /// </summary>
        public string DownloadStatus { get; set; }
    }
}
