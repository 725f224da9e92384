namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// A partition of the USB key.
    /// </summary>
    public class Partition
    {
        /// <summary>
        /// Partition number, from 1.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// FAT32, NTFS or EXFAT.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// File system name.
        /// </summary>
        public string FileSystem { get; set; }

        /// <summary>
        /// Volume label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Size in MB; 0 takes what is left of the key.
        /// </summary>
        public double Size { get; set; }
    }
}
