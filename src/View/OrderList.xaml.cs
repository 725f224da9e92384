using System.Windows.Controls;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Order list screen: the active orders of the signed-in user (DataContext = OrderListViewModel).
    /// </summary>
    public partial class OrderList : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public OrderList()
        {
            InitializeComponent();
        }
    }
}
