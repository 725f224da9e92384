/*
 * Backs the start screen, which offers two paths: downloading recovery files, which leads to the
 * login screen, and creating a recovery USB from files already downloaded, which opens the burn
 * screen. Each command swaps MainViewModel.ContentControlView for a new view, builds its view
 * model as the DataContext, and then updates the navigation menu. Burn view models built here
 * share the single DDM this class holds. Only CreateRecoveryRelayCommand subscribes to
 * StateChanged, and DownloadRecoveryRelayCommand removes that subscription before leaving.
 */
using System;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.ViewModel
{
    public class OptionsViewModel:BaseViewModel,IDisposable
    {
        private MainViewModel mainViewModel;
        /// <summary>
        /// Resets the USB size and brand in Constants, hides the navigation menu and clears the
        /// message box's RequestPage before the screen is shown.
        /// </summary>
        public OptionsViewModel(MainViewModel ObjmainViewModel)
        {
            Constants.USBSize = string.Empty;
            Constants.USBBrand = string.Empty;
            this.mainViewModel = ObjmainViewModel;
            // Update Navigation Menu
            mainViewModel.IsMenuItemsVisible="Hidden";
            mainViewModel.MessageBoxVM.RequestPage = "";
        }

        #region Properties
        public string DownloadRecoveryText
        {
            get
            {
                return App.LanguageInfo["txtDownloadRecovery"];
            }
        }

        public string DigitalOrderText
        {
            get
            {
                return App.LanguageInfo["txtDigitalOrder"];
            }
        }

        public string DownloadRecoveryFilesText
        {
            get
            {
                return App.LanguageInfo["txtDownloadRecoveryFiles"];
            }
        }

        public string DownloadedRecoveryText
        {
            get
            {
                return App.LanguageInfo["txtDownloadedRecovery"];
            }
        }


        public string CreateRecoveryText
        {
            get
            {
                return App.LanguageInfo["txtCreateRecovery"];
            }
        }

        public string CreateRecoveryUSBText
        {
            get
            {
                return App.LanguageInfo["txtCreateRecoveryUSB"];
            }
        }
        #endregion

        #region Properties_DownloadRecovery

        /// <summary>
        /// An empty DDM created with this view model and handed to every BurnUSBViewModel built
        /// here, so both burn commands share one instance.
        /// </summary>
        private Model.DDM objDDM = new Model.DDM();
        //--Download_RMF_RelayCommand
        private RelayCommand _downloadRecoveryRelayCommand;
        
        public RelayCommand DownloadRecoveryRelayCommand
        {
            get
            {
                // Before going to login, this detaches DoStateChanged and drops the burn view
                // model so it no longer refers to this instance. Removing a handler that was never
                // added, as after SelectRmf, has no effect.
                return _downloadRecoveryRelayCommand ?? (_downloadRecoveryRelayCommand = new RelayCommand(() =>
                {
                    //--Download_RMF
                    if (mainViewModel.objBurnUSBVM != null)
                    {
                        mainViewModel.objBurnUSBVM.StateChanged -= DoStateChanged;
                        mainViewModel.objBurnUSBVM = null;
                    }
                    mainViewModel.ContentControlView = new View.Login();
                    _objLoginViewModel = new LoginViewModel(mainViewModel);
                    mainViewModel.ContentControlView.DataContext = _objLoginViewModel;
                    MenuItems objNavMenu = new MenuItems();
                    objNavMenu.ShowHide(mainViewModel, "Login");
                }, () =>
                {
                    return true;
                }));
            }
            // Setters on these commands replace the cached instance and raise a change
            // notification so that bindings pick it up.
            set
            {
                _downloadRecoveryRelayCommand = value;
                OnPropertyChanged("DownloadRecoveryRelayCommand");
            }
        }


        #endregion

        #region Properties_DownloadedRecovery

        //--Create_Recovery_RelayCommand
        private RelayCommand _createRecoveryRelayCommand;

        public RelayCommand CreateRecoveryRelayCommand
        {
            get
            {
                return _createRecoveryRelayCommand ?? (_createRecoveryRelayCommand = new RelayCommand(() =>
                {
                    //--Select_Downloded_RMF
                    mainViewModel.ContentControlView = new View.BurnUSB();
                    // IsDMT is set to false before the burn view model is built, whereas SelectRmf
                    // leaves it unchanged.
                    Constants.IsDMT = false;
                    mainViewModel.objBurnUSBVM = new BurnUSBViewModel(mainViewModel, objDDM);
                    // The subscription lets the burn view model's state changes reach this
                    // instance; DownloadRecovery removes it.
                    mainViewModel.objBurnUSBVM.StateChanged += DoStateChanged;
                    mainViewModel.ContentControlView.DataContext = mainViewModel.objBurnUSBVM;
                    // The menu here comes from CreateMenu, while the other commands use
                    // MenuItems.ShowHide.
                    mainViewModel.CreateMenu("UCT");
                }, () =>
                {
                    return true;
                }));
            }
            set
            {
                _createRecoveryRelayCommand = value;
                OnPropertyChanged("CreateRecoveryRelayCommand");
            }
        }
        #endregion

        private LoginViewModel _objLoginViewModel;

        private RelayCommand _loginBtnRelayCommand;
        public RelayCommand LoginBtnRelayCommand
        {
            get
            {
                // Same navigation as DownloadRecovery, but the burn view model is not detached.
                // Failures are always logged, and the exception itself is logged only when
                // extensive logging is on.
                return _loginBtnRelayCommand ?? (_loginBtnRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        mainViewModel.ContentControlView = new View.Login();
                        _objLoginViewModel = new LoginViewModel(mainViewModel);
                        mainViewModel.ContentControlView.DataContext = _objLoginViewModel;
                        MenuItems objNavMenu = new MenuItems();
                        objNavMenu.ShowHide(mainViewModel, "Login");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("There was error opening DMT");
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("There was error opening DMT :", ex);
                        }
                    }
                }, () =>
                {
                    return true;
                }));
            }
            set
            {
                _loginBtnRelayCommand = value;
                OnPropertyChanged("LoginBtnRelayCommand");
            }
        }
        private RelayCommand _selectRmfRelayCommand;
        public RelayCommand SelectRmfRelayCommand
        {
            get
            {
                // Opens the burn screen like CreateRecovery but without setting IsDMT or
                // subscribing to StateChanged. It marks the menu with the SelectRecovery step
                // instead.
                return _selectRmfRelayCommand ?? (_selectRmfRelayCommand = new RelayCommand(() =>
                {
                    try
                    {                       
                        //--Select_Downloded_RMF
                        mainViewModel.ContentControlView = new View.BurnUSB();
                        mainViewModel.objBurnUSBVM = new BurnUSBViewModel(mainViewModel, objDDM);
                        mainViewModel.ContentControlView.DataContext = mainViewModel.objBurnUSBVM;
                        MenuItems objNavMenu = new MenuItems();
                        objNavMenu.ShowHide(mainViewModel, "SelectRecovery");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("There was error opening UCT");
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("There was error opening UCT :", ex);
                        }
                    }
                }, () =>
                {
                    return true;
                }));
            }
            set
            {
                _selectRmfRelayCommand = value;
                OnPropertyChanged("SelectRmfRelayCommand");
            }
        }

        public void Dispose()
        {
        }

        private void DoStateChanged(UsbStateChangedEventArgs e)
        {

        }
    }
}
