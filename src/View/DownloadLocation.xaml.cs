using System.Windows.Controls;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Download location screen: the folder the recovery files go to (DataContext = DownloadLocationViewModel).
    /// </summary>
    public partial class DownloadLocation : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public DownloadLocation()
        {
            InitializeComponent();
        }
    }
}
