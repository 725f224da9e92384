using System.Windows.Controls;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Download status screen: progress of the recovery file download (DataContext = DownloadStatusViewModel).
    /// </summary>
    public partial class DownloadStatus : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public DownloadStatus()
        {
            InitializeComponent();
        }
    }
}
