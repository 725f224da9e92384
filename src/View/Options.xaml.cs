using System.Windows.Controls;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Options screen: download recovery or create the recovery USB key (DataContext = OptionsViewModel).
    /// </summary>
    public partial class Options : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public Options()
        {
            InitializeComponent();
        }
    }
}
