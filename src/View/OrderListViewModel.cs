/*
 * Backs the order selection screen. It lists active orders read from the saved entitlement
 * response, remembers the chosen order, and on Next posts a download request for it on a
 * BackgroundWorker. DoWork runs DownlodRequest, which stores the server reply in
 * MainViewModel.GlobalDDMObject.DownloadResponse. RunWorkerCompleted then reads that shared object
 * and either moves on to the download location screen or shows an alert. Every alert goes through
 * MessageProperties, which fills the shared MessageBoxVM and takes its colors from the theme
 * dictionary that the constructor loads first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.ViewModel;

namespace USBRecoveryCreator.View
{
    public class OrderListViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared shell view model. Screen switches, the loader flag and every alert on this screen
        /// go through it.
        /// </summary>
        readonly MainViewModel mainViewModel;
        USB objUsb = new USB();
        /// <summary>
        /// Request envelope passed in by the caller. DownlodRequest sets its downloadRequest before
        /// posting, so the same instance is reused for each request.
        /// </summary>
        DDM dDM;
        /// <summary>
        /// Holds the id of the chosen order. Both the row click and Next write it, and
        /// DownlodRequest reads it to build the request, showing a select-order prompt while it is
        /// still null.
        /// </summary>
        ActiveOrders objorder = new ActiveOrders();
        /// <summary>
        /// Theme resources used to look up alert background brushes by key. Its Source is set in
        /// the constructor and changes only if SetResourceDictionary is called again.
        /// </summary>
        ResourceDictionary resourceDictionary = new ResourceDictionary();

        #region Properties

        /// <summary>
        /// Localized labels for the view. Each one is looked up by key in App.LanguageInfo every
        /// time its getter runs.
        /// </summary>
        public string SelectOrderText
        {
            get
            {
                return App.LanguageInfo["SelectOrder"];
            }
        }
        public string NextText
        {
            get
            {
                return App.LanguageInfo["txtNext"];
            }
        }

        public string ExitText
        {
            get
            {
                return App.LanguageInfo["txtExit"];
            }
        }

        public string BackText
        {
            get
            {
                return App.LanguageInfo["txtBack"];
            }
        }


        /// <summary>
        /// Column headers for the order grid, looked up the same way as the labels above.
        /// </summary>
        public string OrderListID
        {
            get
            {
                return App.LanguageInfo["OrderListID"];
            }
        }

        public string OrderListOS
        {
            get
            {
                return App.LanguageInfo["OrderListOS"];
            }
        }
        public string OrderListSNumber
        {
            get
            {
                return App.LanguageInfo["OrderListSNumber"];
            }
        }
        public string OrderListMType
        {
            get
            {
                return App.LanguageInfo["OrderListMType"];
            }
        }

        /// <summary>
        /// Resets the USB size and brand in Constants to empty, then loads the theme dictionary
        /// before any alert can need a brush. An exception is logged and leaves the view model
        /// partly set up.
        /// </summary>
        public OrderListViewModel(MainViewModel ObjMainViewModel, DDM objDDM)
        {
            try
            {
                Constants.USBSize = string.Empty;
                Constants.USBBrand = string.Empty;
                this.mainViewModel = ObjMainViewModel;
                dDM = objDDM;
                SetResourceDictionary();
                // A row click copies the selected order's id into objorder. A click with nothing
                // selected leaves the previous id in place.
                m_RowClickCommand = new DelegateCommand(() =>
                {
                    if (SelectedDataFile != null)
                    {
                        objorder.id = SelectedDataFile.id;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Starts the download request off the UI thread. forceArgument is converted to an int,
        /// passed as the worker argument, converted again in DoWork and ends up as the request's
        /// Force value; Next passes 0. The loader is shown here and hidden in the completion
        /// handler.
        /// </summary>
        public void InitiateWorker(Object forceArgument)
        {
            try
            {
                int force = Convert.ToInt32(forceArgument);
                mainViewModel.IsLoaderVisible = "Visible";
                // A new worker is created on each call, so the two handlers attach only to this
                // fresh instance and do not stack on an earlier one.
                _orderWorker = new System.ComponentModel.BackgroundWorker();
                _orderWorker.DoWork += _orderWorker_DoWork;
                _orderWorker.RunWorkerCompleted += _orderWorker_RunWorkerCompleted;
                _orderWorker.RunWorkerAsync(force);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception when starting background worker in Orderlist");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Exception when starting background worker in Orderlist", ex);
                }
            }
        }
        /// <summary>
        /// Runs after DownlodRequest and branches on the Code of the shared DownloadResponse. Code
        /// 0 opens the download location screen with the global DDM. Codes 301, 302 and 305 show
        /// prompts with their own MessageStatus. Code 4 and any unlisted code show a communication
        /// error. Codes 1, 2, 303 and 304 are only logged, which leaves the user on this screen
        /// with the loader hidden.
        /// </summary>
        private void _orderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                mainViewModel.IsLoaderVisible = "Hidden";
                // A null response means DownlodRequest stored nothing. That happens with no order
                // id, no internet, an empty reply or an exception after the reset.
                if (MainViewModel.GlobalDDMObject.DownloadResponse != null)
                {
                    if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 0)
                    {
                        mainViewModel.ContentControlView = new View.DownloadLocation();
                        _objDownloadLocationViewModel = new DownloadLocationViewModel(mainViewModel, MainViewModel.GlobalDDMObject);
                        mainViewModel.ContentControlView.DataContext = _objDownloadLocationViewModel;
                        MenuItems objmenu = new MenuItems();
                        objmenu.ShowHide(mainViewModel, "Select download location");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 1)
                    {
                        Logger.Log("Invalid request type or un supported request received.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 2)
                    {
                        Logger.Log("CRC validation failed.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 301)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            mainViewModel.MessageBoxVM.MessageStatus = "Order Expired";
                            // For an expired order the Yes button is hidden, and only the exit
                            // button shows, labelled with the txtNO text.
                            MessageProperties(App.LanguageInfo["DownloadError"], App.LanguageInfo["OrerExpired"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtNO"]);
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Order Expired.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 302)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            mainViewModel.MessageBoxVM.MessageStatus = "Order Completed";
                            // A completed order gets a single OK button and no exit button.
                            MessageProperties(App.LanguageInfo["DownloadError"], App.LanguageInfo["OrerCompleted"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Order is in Closed status.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 303)
                    {
                        Logger.Log("Order does not belong to the customer.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 304)
                    {
                        Logger.Log("Invalid Session Id.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 305)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            mainViewModel.MessageBoxVM.MessageStatus = "You are currently downloading this order in the other system.Do you want to Cancel that download ?";
                            // MessageStatus is set to the question text, and both buttons are
                            // shown, labelled Yes and No.
                            MessageProperties(App.LanguageInfo["DownloadError"], App.LanguageInfo["CancelDownload"], "", Constants.ExclamatorySymbol, "MessageBodyBgBlueColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Download already in progress from another machine.");
                    }
                    else if (MainViewModel.GlobalDDMObject.DownloadResponse.Code == 4)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            MessageProperties("", App.LanguageInfo["CommunicationError"], "", "", "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Unable to Connect Database.");
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            MessageProperties("", App.LanguageInfo["CommunicationError"], "", "", "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Communication with the Evritra Support site has been interrupted.Ensure Evritra Support site is running successfully.");
                    }
                }
                else if (Internetstatus)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        MessageProperties("", App.LanguageInfo["CommunicationError"], "", "", "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                        mainViewModel.IsMessageFlyoutVisible = true;
                    });
                    Logger.Log("Communication with the Evritra Support site has been interrupted.Ensure Evritra Support site is running successfully.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex.Message, ex);
            }
        }
        /// <summary>
        /// Runs on the worker thread, which is why DownlodRequest sends every alert through the UI
        /// dispatcher.
        /// </summary>
        private void _orderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DownlodRequest(Convert.ToInt32(e.Argument));
        }

        /// <summary>
        /// Chooses the high-contrast or standard style file from the system setting.
        /// MessageProperties looks its color keys up in whichever file is loaded, so both files
        /// need the same brush keys.
        /// </summary>
        public void SetResourceDictionary()
        {
            if (SystemParameters.HighContrast == true)
            {
                resourceDictionary.Source = new Uri("/View/Themes/HighContrastThemeDictionary.xaml", UriKind.Relative);
            }
            else
            {
                resourceDictionary.Source = new Uri("/View/Themes/StandardStyles.xaml", UriKind.Relative);
            }
        }
        /// <summary>
        /// Bound to the grid's selected row. Next reads it and only shows a prompt when it is null.
        /// </summary>
        public ActiveOrders SelectedDataFile { get; set; }
        public System.Windows.Input.ICommand RowClickCommand
        {
            get
            {
                return m_RowClickCommand;
            }
        }

        /// <summary>
        /// Rebuilt from EntitlementResponse.xml in the user's roaming folder on each read. Every
        /// binding refresh parses the file again, and no list is cached.
        /// </summary>
        public IList<ActiveOrders> OrderList
        {
            get
            {
                string EntitlementFilePath = System.IO.Path.Combine(Constants.userRomingFolderRootPath, "EntitlementResponse.xml");
                return Common.WebServices.GetActiveOrderList(EntitlementFilePath);
            }
        }

        #endregion

        #region Properties_OrderList
        private RelayCommand _backBtnRelayCommand;
        public RelayCommand BackBtnRelayCommand
        {
            get
            {
                // Back returns to the login screen with a new LoginViewModel. Unlike Next, it does
                // not update the navigation menu.
                return _backBtnRelayCommand ?? (_backBtnRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        mainViewModel.ContentControlView = new View.Login();
                        _objLoginViewModel = new LoginViewModel(mainViewModel);
                        mainViewModel.ContentControlView.DataContext = _objLoginViewModel;
                    }

                    catch (Exception ex)
                    {

                    }
                }, () =>
                {
                    return true;
                }));
            }
        }
        //--Next_RelayCommand
        protected RelayCommand _NextRelayCommand;
        public RelayCommand NextRelayCommand
        {
            get
            {
                // Next copies the selected order's id, OS and machine type into Constants and
                // records the order-selected stage in App.failureSource. It then starts the
                // request with force 0.
                return _NextRelayCommand ?? (_NextRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        ActiveOrders objActiveOrders = SelectedDataFile;
                        if (objActiveOrders != null)
                        {

                            App.failureSource = FailureSection.OrderSelected.ToString();
                            objorder.id = objActiveOrders.id;
                            Constants.OrderNo = objActiveOrders.id;
                            Constants.DownloadingOS = objActiveOrders.os;
                            Constants.DownloadingMType = objActiveOrders.machineType;
                            InitiateWorker(0);
                        }
                        else
                        {
                            // With no selection, the select-order text becomes the heading and
                            // only an OK button is shown.
                            MessageProperties(App.LanguageInfo["SelectOrder"], "", "", "", "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                            mainViewModel.IsMessageFlyoutVisible = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex.Message);
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException(ex.Message, ex);
                        }
                    }
                }, () =>
                {
                    return true;
                }));
            }
            // Replacing the command raises a change notification so that bound controls pick up
            // the new instance.
            set
            {
                _NextRelayCommand = value;
                OnPropertyChanged("NextRelayCommand");
            }
        }

        /// <summary>
        /// Posts the download request for objorder.id and stores the reply in the shared
        /// DownloadResponse for the completion handler. It runs on the worker thread, so every
        /// alert goes through Dispatcher.BeginInvoke. The previous response is cleared first so
        /// that a stale reply is never read as this request's.
        /// </summary>
        public void DownlodRequest(int force)
        {
            try
            {
                MainViewModel.GlobalDDMObject.DownloadResponse = null;
                // With no order id nothing is posted, and the response stays null.
                if (objorder.id != null)
                {
                    // Kept in a field because the completion handler uses it to tell an offline
                    // failure from a server failure.
                    Internetstatus = MainViewModel.IsInternetAvailable();
                    if (Internetstatus)
                    {
                        //downloadrequst
                        DownloadRequst downloadrequst = new DownloadRequst();
                        downloadrequst.ID = objorder.id;
                        downloadrequst.Force = force;
                        // The request travels on the shared dDM envelope and overwrites any
                        // earlier downloadRequest.
                        dDM.downloadRequest = downloadrequst;
                        string Result = Common.WebServices.PostDownloadRequest(dDM);
                        if (!string.IsNullOrEmpty(Result))
                        {
                            var responseDdm = Result.Deserialize<DDM>();
                            mainViewModel.IsLoaderVisible = "Hidden";
                            // The file list is changed only for code 0. Each Source has the entity
                            // &amp; turned back into a plain ampersand, so a?x=1&amp;y=2 becomes
                            // a?x=1&y=2.
                            if (responseDdm.DownloadResponse.Code == 0)
                            {
                                responseDdm.DownloadResponse.Recovery.FileList.ForEach(x =>
                                {
                                    x.Source = x.Source.Replace("&amp;", "&");
                                });
                            }
                            // Stored for every code, so the completion handler sees failure codes
                            // as well as success.
                            MainViewModel.GlobalDDMObject.DownloadResponse = responseDdm.DownloadResponse;
                        }
                        else
                        {
                            // An empty reply leaves the response null and queues a communication
                            // error from here.
                            MainViewModel.GlobalDDMObject.DownloadResponse = null;
                            Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                            {

                                MessageProperties("", App.LanguageInfo["CommunicationError"], "", "", "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                                mainViewModel.IsMessageFlyoutVisible = true;
                            });
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            // Offline case: shows the internet failure prompt with OK and No
                            // buttons. The completion handler then skips its own alert because
                            // Internetstatus is false.
                            mainViewModel.MessageBoxVM.MessageStatus = "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.";
                            MessageProperties(App.LanguageInfo["InternetFailureHeader"], App.LanguageInfo["InternetFailure"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                            mainViewModel.IsMessageFlyoutVisible = true;
                        });
                        Logger.Log("Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.");
                    }

                }
                else
                {
                    // No order id: the user is prompted to select an order, and nothing is posted.
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        MessageProperties("", App.LanguageInfo["SelectOrder"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    });
                    Logger.Log("Please select an order.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex.Message, ex);
            }
        }
        /// <summary>
        /// Fills the shared MessageBoxVM for the next alert; callers then set
        /// IsMessageFlyoutVisible to show it. color is a key into the theme dictionary, and yes and
        /// exit label the buttons whose visibility the two flags control. The hyperlink is always
        /// hidden. Grid tab stops are turned off first, even when MessageBoxVM is null and nothing
        /// else gets set.
        /// </summary>
        public void MessageProperties(string heading, string message, string note, string symbol, string color, bool yesVisible, bool exitVisible, string yes, string exit)
        {
            try
            {
                mainViewModel.IsGridTabStop = false;
                if (mainViewModel.MessageBoxVM != null)
                {
                    mainViewModel.MessageBoxVM.AlertHeading = heading;
                    mainViewModel.MessageBoxVM.AlertNote = note;
                    mainViewModel.MessageBoxVM.AlertMessage = message;
                    mainViewModel.MessageBoxVM.AlertSymbol = symbol;

                    // The key is resolved against the dictionary chosen in SetResourceDictionary.
                    // A value that is not a Brush makes the cast throw, and the exception is
                    // logged below.
                    mainViewModel.MessageBoxVM.BackgroundColor = (Brush)resourceDictionary[color];
                    mainViewModel.MessageBoxVM.IsYesVisible = yesVisible;
                    mainViewModel.MessageBoxVM.YesText = yes;
                    mainViewModel.MessageBoxVM.IsHyperlinkVisible = false;
                    mainViewModel.MessageBoxVM.IsExitVisible = exitVisible;
                    mainViewModel.MessageBoxVM.ExitText = exit;

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex.Message, ex);
            }
        }
        #endregion
        #region Exit Funcationality from header
        private RelayCommand _exitRelayCommand;
        private DownloadLocationViewModel _objDownloadLocationViewModel;

        /// <summary>
        /// Created in the constructor and exposed read-only through RowClickCommand.
        /// </summary>
        private ICommand m_RowClickCommand;
        private LoginViewModel _objLoginViewModel;

        /// <summary>
        /// Replaced by a new worker on each InitiateWorker call.
        /// </summary>
        BackgroundWorker _orderWorker;

        /// <summary>
        /// Written on the worker thread by DownlodRequest and read in RunWorkerCompleted after the
        /// worker finishes.
        /// </summary>
        private bool Internetstatus;
        //--Exit_RelayCommand
        public RelayCommand ExitRelayCommand
        {
            get
            {
                // Exit closes nothing itself. It sets MessageStatus to Exit and opens a
                // confirmation with Yes and No buttons.
                return _exitRelayCommand ?? (_exitRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        mainViewModel.MessageBoxVM.MessageStatus = "Exit";
                        MessageProperties(App.LanguageInfo["ApplicationExitConfirmationHeading"], (App.LanguageInfo["ApplicationExitConfirmation"]), "", Constants.QuestionSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex.Message, ex);
                    }
                }, () =>
                {
                    return true;
                }));
            }
        }
        #endregion
    }
}
