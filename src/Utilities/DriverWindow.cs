using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.ViewModel;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// A hidden top-level window that receives WM_DEVICECHANGE and raises StateChanged when a volume
    /// arrives or is removed. (A message-only window would not get these broadcasts.)
    /// It must be created on a thread that pumps messages, e.g. the UI thread.
    /// </summary>
    public class DriverWindow : NativeWindow, IDisposable
    {
        #region Native Structures
        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastHdr
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastVolume
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised once per drive letter when a volume arrives or is removed.
        /// </summary>
        public event UsbStateChangedEventHandler StateChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the hidden window.
        /// </summary>
        public DriverWindow()
        {
            CreateHandle(new CreateParams());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Destroys the window.
        /// </summary>
        public void Dispose()
        {
            DestroyHandle();
        }

        /// <summary>
        /// Turns DBT_DEVICEARRIVAL / DBT_DEVICEREMOVECOMPLETE of a volume into StateChanged.
        /// </summary>
        /// <param name="m">The window message.</param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Constants.WMDeviceChange && m.LParam != IntPtr.Zero)
            {
                int deviceEvent = m.WParam.ToInt32();
                if (deviceEvent == Constants.DBTDeviceArrival || deviceEvent == Constants.DBTDeviceRemoveComplete)
                {
                    DevBroadcastHdr header = Marshal.PtrToStructure<DevBroadcastHdr>(m.LParam);
                    if (header.dbch_devicetype == Constants.DBTDevTypeVolume)
                    {
                        DevBroadcastVolume volume = Marshal.PtrToStructure<DevBroadcastVolume>(m.LParam);
                        UsbStateChange state = deviceEvent == Constants.DBTDeviceArrival ? UsbStateChange.Arrived : UsbStateChange.Removed;
                        for (int bit = 0; bit < 26; bit++)
                        {
                            if ((volume.dbcv_unitmask & (1 << bit)) != 0)
                            {
                                StateChanged?.Invoke(new UsbStateChangedEventArgs
                                {
                                    State = state,
                                    Disk = new USBDeviceInfo((char)('A' + bit) + Constants.COLON)
                                });
                            }
                        }
                    }
                }
            }
            base.WndProc(ref m);
        }
        #endregion
    }
}
