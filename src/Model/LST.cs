namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// An entry of a .lst file: a file on the USB key and its MD5.
    /// </summary>
    public class LST
    {
        /// <summary>
        /// Path of the file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Folder on the USB key.
        /// </summary>
        public string CopyPath { get; set; }

        /// <summary>
        /// Expected MD5.
        /// </summary>
        public string FileLevelMD5 { get; set; }

        /// <summary>
        /// Valid, Invalid or Missing.
        /// </summary>
        public string IsFileLevelMD5Valid { get; set; }
    }
}
