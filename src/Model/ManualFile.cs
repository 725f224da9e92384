namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// A small text file that the META file carries and that is written to the USB key.
    /// </summary>
    public class ManualFile
    {
        /// <summary>
        /// File name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Folder on the USB key.
        /// </summary>
        public string Copypath { get; set; }

        /// <summary>
        /// File text.
        /// </summary>
        public string FContent { get; set; }

        /// <summary>
        /// MD5 or CRC of the file.
        /// </summary>
        public string ISOLevelMD5 { get; set; }

        /// <summary>
        /// SHA-256 of the file.
        /// </summary>
        public string CheckSha { get; set; }

        /// <summary>
        /// Operating system tag written to os.tag.
        /// </summary>
        public string OsTag { get; set; }

        /// <summary>
        /// ID of the partition the file goes to.
        /// </summary>
        public int Partition { get; set; }
    }
}
