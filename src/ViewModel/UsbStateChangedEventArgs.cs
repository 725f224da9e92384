using USBRecoveryCreator.Model;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// What happened to a USB volume.
    /// </summary>
    public enum UsbStateChange
    {
        /// <summary>
        /// Arrived is 0, so a new UsbStateChangedEventArgs reports Arrived until State is set.
        /// </summary>
        Arrived,
        Removed
    }

    /// <summary>
    /// Handles a USB volume that arrived or was removed.
    /// </summary>
    /// <param name="e">The volume and what happened to it.</param>
    public delegate void UsbStateChangedEventHandler(UsbStateChangedEventArgs e);

    /// <summary>
    /// A USB volume that arrived or was removed.
    /// </summary>
    public class UsbStateChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// Arrived or Removed.
        /// </summary>
        public UsbStateChange State { get; set; }

        /// <summary>
        /// The volume, with only its drive letter set (e.g. "E:").
        /// </summary>
        public USBDeviceInfo Disk { get; set; }
        #endregion
    }
}
