using System;
using System.Management;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Formats a volume of the USB key through WMI.
    /// </summary>
    public static class USBDriveFormatter
    {
        #region Public Methods
        /// <summary>
        /// Formats the volume mounted at the drive letter with Win32_Volume.Format.
        /// </summary>
        /// <param name="driveLetter">The drive letter, e.g. 'E'.</param>
        /// <param name="label">The volume label.</param>
        /// <param name="fileSystem">"FAT32", "NTFS" or "EXFAT".</param>
        /// <param name="quick">true for a quick format.</param>
        /// <returns>true when Format returned 0 (success).</returns>
        public static bool FormatDrive(char driveLetter, string label, string fileSystem, bool quick)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_Volume WHERE DriveLetter = '" + driveLetter + ":'"))
            {
                foreach (ManagementObject volume in searcher.Get())
                {
                    using (volume)
                    using (ManagementBaseObject inParams = volume.GetMethodParameters("Format"))
                    {
                        inParams["FileSystem"] = fileSystem;
                        inParams["QuickFormat"] = quick;
                        inParams["ClusterSize"] = 0u;
                        inParams["Label"] = label;
                        inParams["EnableCompression"] = false;
                        using (ManagementBaseObject outParams = volume.InvokeMethod("Format", inParams, null))
                        {
                            return Convert.ToUInt32(outParams["ReturnValue"]) == 0;
                        }
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
