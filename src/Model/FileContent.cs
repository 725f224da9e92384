namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// A file inside a recovery archive or image.
    /// </summary>
    public class FileContent
    {
        /// <summary>
        /// Path inside the archive.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// MD5 of the file.
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// SHA-256 of the file.
        /// </summary>
        public string CheckSHA { get; set; }

        /// <summary>
        /// Unit of Size: KB or MB.
        /// </summary>
        public string SType { get; set; }

        /// <summary>
        /// Size in SType units.
        /// </summary>
        public double Size { get; set; }
    }
}
