using System.Collections.Generic;

namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Partitions, files and manual files of a recovery.
    /// </summary>
    public class Recovery
    {
        /// <summary>
        /// Recovery files (ISO, archives, plain files).
        /// </summary>
        public List<File> FileList { get; set; } = new List<File>();

        /// <summary>
        /// Partitions to create on the USB key.
        /// </summary>
        public List<Partition> PartitionList { get; set; } = new List<Partition>();

        /// <summary>
        /// Small text files written to the USB key.
        /// </summary>
        public List<ManualFile> ManualFileList { get; set; } = new List<ManualFile>();
    }
}
