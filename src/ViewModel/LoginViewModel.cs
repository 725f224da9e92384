/*
 * Drives the login screen. The view binds to localized labels, the login ID and password, and
 * commands for sign-in, back, exit, and opening the register and forgot pages in the default
 * browser. Sign-in checks that both fields are non-empty, shows the shell's loader, and starts a
 * BackgroundWorker. Its DoWork posts the credentials and machine metrics in a DDM object and
 * stores the parsed entitlement response on the shared MainViewModel.GlobalDDMObject.
 * RunWorkerCompleted reads that response's code and either swaps the content view to the order
 * list, or re-enables sign-in and fills the shared message box through MessageProperties. The
 * sign-in, back, exit and completion paths all read mainViewModel, so it must be set before they
 * run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.View;

namespace USBRecoveryCreator.ViewModel
{
    public class LoginViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Set by DoWork from the connectivity check and read by RunWorkerCompleted. When the
        /// response is null, only a true value here makes completion queue the communication-error
        /// message. A false value means DoWork already queued the internet-failure message.
        /// </summary>
        private bool Internetstatus;
        /// <summary>
        /// Replaced with a fresh worker on each sign-in click, and its DoWork and
        /// RunWorkerCompleted handlers are attached to that new instance.
        /// </summary>
        private BackgroundWorker _loginWorker;

        /// <summary>
        /// Prepares the shell for login: it shows the menu, builds the "DMT" menu, clears the
        /// shared USBSize and USBBrand constants so no earlier drive choice carries over, and hides
        /// the loader.
        /// </summary>
        public LoginViewModel(MainViewModel ObjmainViewModel)
        {
            mainViewModel = ObjmainViewModel;
            mainViewModel.IsMenuItemsVisible = "Visible";
            mainViewModel.CreateMenu("DMT");
            Constants.USBSize = string.Empty;
            Constants.USBBrand = string.Empty;
            mainViewModel.IsLoaderVisible = "Hidden";
        }
        /// <summary>
        /// Copies the credentials only when both are non-null; if either is null, neither field is
        /// set. mainViewModel is not assigned here, so it must be set through its property before
        /// the commands or worker handlers that read it are used.
        /// </summary>
        public LoginViewModel(string Password,string EvritraID)
        {
            if (Password != null && EvritraID != null)
            {
                TxtPassword = Password;
                TxtEvritraId = EvritraID;
            }
        }

        #region Properties

        /// <summary>
        /// Each label getter looks up App.LanguageInfo by key on every read. None of them raises a
        /// change notification.
        /// </summary>
        public string LoginIDText
        {
            get
            {
                return App.LanguageInfo["txtLoginID"];
            }
        }
        public string PasswordText
        {
            get
            {
                  return App.LanguageInfo["txtPassword"];
            }
        }

        public string ExitText
        {
            get
            {
                return App.LanguageInfo["txtExit"];
            }
        }

        public string SignInText
        {
            get
            {
                return App.LanguageInfo["txtSignIn"];
            }
        }
        
        public string BackText
        {
            get
            {
                return App.LanguageInfo["txtBack"];
            }
        }

        public string PlaceHolderLoginIDText
        {
            get
            {
                return App.LanguageInfo["TxtLogIn"];
            }
        }

        /// <summary>
        /// The key here is "TxtPassword", cased differently from the "txtPassword" key used by
        /// PasswordText. Whether the two resolve to one entry depends on how App.LanguageInfo
        /// compares keys.
        /// </summary>
        public string PlaceHolderPasswordText
        {
            get
            {
                return App.LanguageInfo["TxtPassword"];
            }
        }
        #endregion
        /// <summary>
        /// Starts true and is set false while a login attempt is in flight. Every failure branch
        /// sets it back to true. The success branch leaves it false, because the login view is
        /// replaced.
        /// </summary>
        private bool _signInEnabled = true;
        public bool SignInEnabled
        {
            get { return _signInEnabled; }
            set
            {
                _signInEnabled = value;
                OnPropertyChanged("SignInEnabled");
            }
        }
        #region Properties

        /// <summary>
        /// Shell view model used to swap the content view, toggle the loader and tab stop, and fill
        /// and show the shared message box.
        /// </summary>
        public MainViewModel mainViewModel { get; set; }
        #endregion
        public void Dispose()
        {
        }   

        private RelayCommand _backBtnRelayCommand;

        /// <summary>
        /// Return Command for Go Back Button
        /// </summary>
        public RelayCommand BackBtnRelayCommand
        {
            get
            {
                // Created once on first read. Running it replaces the content with a new Options
                // view bound to a fresh OptionsViewModel. Any exception is caught and discarded.
                return _backBtnRelayCommand ?? (_backBtnRelayCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            mainViewModel.ContentControlView = new Options();
                            _objOptionsViewModel = new OptionsViewModel(mainViewModel);
                            mainViewModel.ContentControlView.DataContext = _objOptionsViewModel;
                        }
                        catch (Exception)
                        {
                        }
                    }, () => true));
            }
        }

        private RelayCommand _sighInBtnRelayCommand;

        /// <summary>
        /// Login Button Click
        /// </summary>
        public RelayCommand SighInBtnRelayCommand
        {
            get
            {
                // Created once on first read. It validates the fields on the calling thread and
                // hands the network call to the worker.
                return _sighInBtnRelayCommand ?? (_sighInBtnRelayCommand = new RelayCommand(
                               () =>
                               {
                                   // Disabled before validation; the empty-field branch below
                                   // turns it back on at once.
                                   SignInEnabled = false;
                                   // start the bacground worker
                                   _loginWorker = new BackgroundWorker();
                                   _loginWorker.DoWork += _loginWorker_DoWork;
                                   _loginWorker.RunWorkerCompleted += _loginWorker_RunWorkerCompleted;

                                   // Example: with ID "abc" and an empty password, control goes to
                                   // the else branch. Sign-in is re-enabled, the login error is
                                   // cleared, the password-required message is set, and the error
                                   // area is made visible.
                                   if (!string.IsNullOrEmpty(TxtEvritraId) && !string.IsNullOrEmpty(TxtPassword))
                                   {
                                       // Invoke blocks until the loader is set visible, so it is
                                       // showing before the worker starts.
                                       Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            mainViewModel.IsLoaderVisible = "Visible";
                                        }));
                                       _loginWorker.RunWorkerAsync();
                                   }
                                   else
                                   {
                                       SignInEnabled = true;
                                       // The ID is checked first. When it is empty, the password
                                       // message is left as it was, whatever the password holds.
                                       if (string.IsNullOrEmpty(TxtEvritraId))
                                       {
                                           TxtLoginErrorMsg = App.LanguageInfo["TxtEvritraIdRequired"];
                                           IsErrorVisible = "Visible";
                                       }
                                       else
                                       {
                                           TxtLoginErrorMsg = string.Empty;
                                           if (string.IsNullOrEmpty(TxtPassword))
                                           {
                                               TxtPasswordErrorMsg = App.LanguageInfo["TxtPasswordRequired"];
                                               IsErrorVisible = "Visible";
                                           }
                                           else
                                           {
                                               TxtPasswordErrorMsg = string.Empty;
                                           }
                                       }
                                   }
                               }
                               , () => true));
            }
            // Replacing the command raises a change notification so bound buttons pick up the new
            // instance.
            set
            {
                _sighInBtnRelayCommand = value;
                OnPropertyChanged("SighInBtnRelayCommand");
            }
        }

        /// <summary>
        /// Runs after DoWork returns or throws, and maps the stored entitlement response to the
        /// next screen or a message. Hiding the loader is queued at Normal priority, while the
        /// message updates below are queued at Send, the highest dispatcher priority.
        /// </summary>
        void _loginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
               mainViewModel.IsLoaderVisible = "Hidden";
            }));

            // A null response means DoWork had no internet, got an empty reply, failed to
            // deserialize one, or threw. Each of these is handled by the Internetstatus branch or
            // by DoWork itself.
            if (MainViewModel.GlobalDDMObject.EntitlementResponse != null)
            {

                // Code 0 builds the order list view with a new OrderListViewModel over the shared
                // GlobalDDMObject. It then updates the menu for "Select Orders". SignInEnabled
                // stays false.
                if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 0)
                {
                    mainViewModel.ContentControlView = new OrderList();                   
                    mainViewModel.objOrderListVM = new OrderListViewModel(mainViewModel, MainViewModel.GlobalDDMObject);                  
                    mainViewModel.ContentControlView.DataContext = mainViewModel.objOrderListVM;

                    MenuItems _objMenuItems = new MenuItems();
                    _objMenuItems.ShowHide(mainViewModel, "Select Orders");

                    Logger.Log("Logged In Successfully");
                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 1) //Invalid Request type
                {
                    SignInEnabled = true;
                    Logger.Log("Invalid request type or un supported request received.");
                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 3)//Invalid Data
                {
                    SignInEnabled = true;
                    Logger.Log("Invalid data received.");
                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 2)
                {
                    SignInEnabled = true;
                    Logger.Log("CRC validation failed");
                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 201)
                {
                    // Invalid Credentials
                    SignInEnabled = true;
                    Logger.Log("Authentication Failed.");
                    mainViewModel.MessageBoxVM.RequestPage = "Login";
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                    {
                        MessageProperties(App.LanguageInfo["InvalidDetails"],
                                             App.LanguageInfo["AuthenticationFailed"],
                                             string.Empty, Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));
                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 202)
                {
                    //No active orders
                    SignInEnabled = true;
                    Logger.Log("No active orders present.");
                    mainViewModel.MessageBoxVM.MessageStatus = "No Orders";
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                    {
                        MessageProperties(App.LanguageInfo["NoActiveOrdersHeader"],
                                              App.LanguageInfo["NoActiveOrders"],
                                              string.Empty, Constants.ExclamatorySymbol, "MessageBodyBgBlueColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));

                }
                else if (MainViewModel.GlobalDDMObject.EntitlementResponse.code == 4)
                {
                    //DB Connection issue
                    SignInEnabled = true;
                    Logger.Log("Unable to Connect Database.");
                    mainViewModel.MessageBoxVM.RequestPage = "Login";
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                    {

                        MessageProperties(string.Empty, App.LanguageInfo["CommunicationError"],
                                             string.Empty, string.Empty, "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], string.Empty);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));

                }
                else
                {
                    SignInEnabled = true;
                    Logger.Log("Communication with the Evritra Support site has been interrupted." +
                    "Ensure Evritra Support site is running successfully.");
                    mainViewModel.MessageBoxVM.RequestPage = "Login";
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                    {                     

                        MessageProperties(string.Empty,
                                            App.LanguageInfo["CommunicationError"],
                                            string.Empty, string.Empty, "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], string.Empty);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));
                }
            }
            else if (Internetstatus)
            {
                SignInEnabled = true;
                Logger.Log("Communication with the Evritra Support site has been interrupted." +
                "Ensure Evritra Support site is running successfully.");
                mainViewModel.MessageBoxVM.RequestPage = "Login";
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                {


                    MessageProperties(string.Empty,
                                        App.LanguageInfo["CommunicationError"],
                                        string.Empty, string.Empty, "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], string.Empty);
                    mainViewModel.IsMessageFlyoutVisible = true;
                }));
            }
        }


        /// <summary>
        /// Runs on a worker thread. It checks connectivity, then posts an entitlement request. The
        /// result is left on MainViewModel.GlobalDDMObject.EntitlementResponse for
        /// RunWorkerCompleted to read.
        /// </summary>
        private void _loginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SignInEnabled = false;

            DDM objDDM = new DDM();
            try
            {
                Internetstatus = MainViewModel.IsInternetAvailable();
                if (Internetstatus)
                {
                    // Sets the shared IsDMT flag before the request is built.
                    Constants.IsDMT = true;
                    this.IsErrorVisible = "Hidden";
                    Entitlement _objEntitlement = new Entitlement();
                    Metrics _objMetrics = new Metrics();
                    _objEntitlement.evritraID = TxtEvritraId;
                    _objEntitlement.password = TxtPassword;
                    // The metrics come from the machine constants: brand, type and client ID.
                    _objMetrics.brand = Constants.MachineBrand;
                    _objMetrics.machineType = Constants.MachineType;
                    _objMetrics.clientId = Constants.MachineClientID;
                    objDDM.Entitlement = _objEntitlement;
                    objDDM.Metrics = _objMetrics;

                    // The response is cleared before posting. If the post returns an empty string
                    // or deserialization yields null, completion then sees null rather than the
                    // result of an earlier attempt.
                    MainViewModel.GlobalDDMObject.EntitlementResponse = null;
                    string entitlementResponseXml = WebServices.PostEntitlement(objDDM);
                    if (!string.IsNullOrEmpty(entitlementResponseXml))
                    {
                        // Only the EntitlementResponse part of the deserialized DDM is kept; the
                        // rest of the parsed object is discarded.
                        DDM responseDdm = Serializer.Deserialize<DDM>(entitlementResponseXml);
                        if (responseDdm != null)
                        {
                            MainViewModel.GlobalDDMObject.EntitlementResponse = responseDdm.EntitlementResponse;
                        }
                    }
                }
                else
                {
                    // With no connection, the response is set to null and the internet-failure
                    // message is queued here. Because Internetstatus is false, completion adds no
                    // second message.
                    Logger.Log("Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.");
                    MainViewModel.GlobalDDMObject.EntitlementResponse = null;
                    mainViewModel.MessageBoxVM.MessageStatus= "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.";
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                    {
                        MessageProperties(App.LanguageInfo["InternetFailureHeader"],
                                             App.LanguageInfo["InternetFailure"],
                                             string.Empty, Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);

                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));
                    SignInEnabled = true;
                }

            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                {
                    mainViewModel.IsLoaderVisible = "Hidden";
                    this.SignInEnabled = true;
                    MessageProperties(string.Empty, App.LanguageInfo["CommunicationError"],
                        string.Empty, string.Empty, "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], string.Empty);
                    mainViewModel.IsMessageFlyoutVisible = true;
                }));
                Logger.Log("There was error while Login");
                if (Constants.IsExtensiveLog)
                    Logger.LogException("There was error while Login :", ex);
            }
        }
        /// <summary>
        /// Fills the shared message box but does not show it; each caller sets
        /// IsMessageFlyoutVisible afterwards. IsGridTabStop is cleared even when MessageBoxVM is
        /// null. The color argument is a resource key that is looked up in
        /// mainViewModel.resourceDictionary and cast to Brush. The hyperlink is always hidden.
        /// </summary>
        public void MessageProperties(string heading, string message,
                                                          string note, string symbol,
                                                          string color, bool yesVisible,
                                                          bool exitVisible,
                                                          string yes, string exit)
        {
            mainViewModel.IsGridTabStop = false;
            if (mainViewModel.MessageBoxVM != null)
            {
                mainViewModel.MessageBoxVM.AlertHeading = heading;
                mainViewModel.MessageBoxVM.AlertNote = note;
                mainViewModel.MessageBoxVM.AlertMessage = message;
                mainViewModel.MessageBoxVM.AlertSymbol = symbol;
                mainViewModel.MessageBoxVM.BackgroundColor = (Brush)mainViewModel.resourceDictionary[color];

                mainViewModel.MessageBoxVM.IsYesVisible = yesVisible;
                mainViewModel.MessageBoxVM.YesText = yes;
                mainViewModel.MessageBoxVM.IsHyperlinkVisible = false;
                mainViewModel.MessageBoxVM.IsExitVisible = exitVisible;
                mainViewModel.MessageBoxVM.ExitText = exit;
            }
        }

        /// <summary>
        /// Takes the password from a PasswordBox passed as a command parameter.
        /// PasswordBox.Password is not a dependency property, so it cannot be bound directly.
        /// </summary>
        private void Execute(object parameter)
        {
            System.Windows.Controls.PasswordBox passwordBox = parameter as System.Windows.Controls.PasswordBox;
            TxtPassword = passwordBox.Password;
        }

        #region Login Id and Password

        private string _txtEvritraID;

        /// <summary>
        /// Raises a change notification only when the new value differs by ordinal string
        /// comparison.
        /// </summary>
        public string TxtEvritraId
        {
            get { return _txtEvritraID; }
            set
            {
                if (!string.Equals(_txtEvritraID, value))
                {
                    _txtEvritraID = value;
                    OnPropertyChanged("TxtEvritraId"); //property name, this will call by reflection
                }
            }
        }

        private string _txtLoginErrorMsg;

        public string TxtLoginErrorMsg
        {
            get { return _txtLoginErrorMsg; }
            set
            {
                if (!string.Equals(_txtLoginErrorMsg, value))
                {
                    _txtLoginErrorMsg = value;
                    OnPropertyChanged("TxtLoginErrorMsg"); //property name, this will call by reflection
                }
            }
        }

        private string _txtPasswordErrorMsg;

        public string TxtPasswordErrorMsg
        {
            get { return _txtPasswordErrorMsg; }
            set
            {
                if (!string.Equals(_txtPasswordErrorMsg, value))
                {
                    _txtPasswordErrorMsg = value;
                    OnPropertyChanged("TxtPasswordErrorMsg"); //property name, this will call by reflection
                }
            }
        }

        private string _isErrorVisible;

        /// <summary>
        /// Holds a visibility name such as "Visible" or "Hidden" as a string for the view's
        /// binding. It is set to "Hidden" by DoWork on a connected attempt.
        /// </summary>
        public string IsErrorVisible
        {
            get { return _isErrorVisible; }
            set
            {
                if (!string.Equals(_isErrorVisible, value))
                {
                    _isErrorVisible = value;
                    OnPropertyChanged("IsErrorVisible"); //property name, this will call by reflection
                }
            }
        }
        private string _txtPassword;
        /// <summary>
        /// Unlike the other fields, this raises a change notification on every set, even when the
        /// value is unchanged.
        /// </summary>
        public string TxtPassword
        {
            get { return _txtPassword; }
            set
            {
                _txtPassword = value;
                OnPropertyChanged("TxtPassword");
            }
        }
        #endregion
        #region Exit Button

        private RelayCommand _exitRelayCommand;

        /// <summary>
        /// Return Command for Exit Button
        /// </summary>
        public RelayCommand ExitRelayCommand
        {
            get
            {
                // Does not close the application itself. It sets MessageStatus to "Exit" and shows
                // a confirmation with the question symbol and Yes and No buttons. Any exception is
                // caught and discarded.
                return _exitRelayCommand ?? (_exitRelayCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            mainViewModel.MessageBoxVM.MessageStatus = "Exit";
                            MessageProperties(App.LanguageInfo["ApplicationExitConfirmationHeading"], App.LanguageInfo["ApplicationExitConfirmation"],
                                          string.Empty, Constants.QuestionSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                            mainViewModel.IsMessageFlyoutVisible = true;
                        }
                        catch (Exception)
                        {
                        }
                    }, () => true));
            }
        }
        #endregion
        #region BackRelayCommand
        /// <summary>
        /// Shared by both back commands; each run replaces it with a new OptionsViewModel over the
        /// same shell.
        /// </summary>
        private OptionsViewModel _objOptionsViewModel;

        private RelayCommand _backRelayCommand;

        /// <summary>
        /// Return Command for Back Button
        /// </summary>
        public RelayCommand BackRelayCommand
        {
            get
            {
                // Behaves the same as BackBtnRelayCommand: it swaps in a new Options view and view
                // model, and discards any exception.
                return _backRelayCommand ?? (_backRelayCommand = new RelayCommand(
                    () =>
                    {
                        try
                        {
                            mainViewModel.ContentControlView = new Options();
                            _objOptionsViewModel = new OptionsViewModel(mainViewModel);
                            mainViewModel.ContentControlView.DataContext = _objOptionsViewModel;
                        }
                        catch (Exception)
                        {
                        }

                    }, () => true));
            }
        }
        #endregion
        private RelayCommand registerRelayCommand;
        public  RelayCommand RegisterRelayCommand
        {
            get
            {
                // Opens Constants.RegisterURL in the default browser through USBComponentManager,
                // passing an empty string as the second argument.
                return registerRelayCommand ?? (registerRelayCommand = new RelayCommand(
                    () =>
                    {
                        USBComponentManager.OpenUrlDefaultBrowser(Constants.RegisterURL, string.Empty);
                    }, () => true));
            }
            // Replacing the command raises a change notification for bound controls.
            set
            {
                this.registerRelayCommand = value;
                OnPropertyChanged("RegisterRelayCommand");
            }
        }
        private RelayCommand forgotRelayCommand;

        public RelayCommand ForgotRelayCommand
        {
            get
            {
                // Opens Constants.ForgotURL the same way the register command opens its URL.
                return forgotRelayCommand ?? (forgotRelayCommand = new RelayCommand(
                    () =>
                    {
                        USBComponentManager.OpenUrlDefaultBrowser(Constants.ForgotURL, string.Empty);
                    }, () => true));
            }
            set
            {
                this.forgotRelayCommand = value;
                OnPropertyChanged("ForgotRelayCommand");
            }
        }
    }
}
