using System.Windows;
using System.Windows.Controls;
using USBRecoveryCreator.ViewModel;

namespace USBRecoveryCreator.View
{
    /// <summary>
    /// Login screen: Evritra ID and password (DataContext = LoginViewModel).
    /// </summary>
    public partial class Login : UserControl
    {
        /// <summary>
        /// Creates the screen.
        /// </summary>
        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the password to the view model (a PasswordBox cannot bind it).
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel loginViewModel)
            {
                loginViewModel.TxtPassword = ((PasswordBox)sender).Password;
            }
        }
    }
}
