using System.Windows.Controls;

namespace USBRecoveryCreator.UI.Flyout
{
    /// <summary>
    /// The message flyout: heading, message, note, symbol, Yes/Exit buttons, user-guide link and dismiss
    /// (DataContext = MessageBoxViewModel).
    /// </summary>
    public partial class MessageFlyout : UserControl
    {
        /// <summary>
        /// Creates the flyout.
        /// </summary>
        public MessageFlyout()
        {
            InitializeComponent();
        }
    }
}
