using System.Windows.Controls;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Create recovery USB screen: choose the META file, choose the USB key, follow the creation
    /// (DataContext = BurnUSBViewModel).
    /// </summary>
    public partial class BurnUSB : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public BurnUSB()
        {
            InitializeComponent();
        }
    }
}
