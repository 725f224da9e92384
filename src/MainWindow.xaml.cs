using System.Windows;

namespace USBRecoveryCreator
{
    /// <summary>
    /// Main window: step list, current screen, loader and message flyout (DataContext = MainViewModel).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Creates the window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
