namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// A removable USB drive.
    /// </summary>
    public class USBDeviceInfo
    {
        public USBDeviceInfo()
        {
        }

        public USBDeviceInfo(string driveLetter)
        {
            DriveLetter = driveLetter;
        }

        /// <summary>
        /// Drive letter with colon, e.g. "E:".
        /// </summary>
        public string DriveLetter { get; set; }

        /// <summary>
        /// WMI DeviceID of the disk, e.g. \\.\PHYSICALDRIVE1.
        /// </summary>
        public string DriveID { get; set; }

        /// <summary>
        /// Disk model.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Size in GB, as text.
        /// </summary>
        public string USBSize { get; set; }

        /// <summary>
        /// Text shown in the drive list.
        /// </summary>
        public string DriveLabel { get; set; }
    }
}
