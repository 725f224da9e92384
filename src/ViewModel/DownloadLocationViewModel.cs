/*
 * View model for the screen where the user picks a folder to receive the recovery download.
 * Browsing accepts only folders on local, non-removable drives. The download command creates the
 * folder if needed, shows the loader and starts a background worker that sums the recovery file
 * sizes and queries the folder's free space. When the worker completes, the values it left in
 * shared fields decide between four outcomes: open the download status view, report no internet,
 * report too little storage, or report a bad location. Every message is set up through
 * MessageProperties before the main view model's flyout is made visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.View;
using Constants = USBRecoveryCreator.Utilities.Constants;
using File = USBRecoveryCreator.Model.File;
using MessageBox = System.Windows.MessageBox;

namespace USBRecoveryCreator.ViewModel
{
    class DownloadLocationViewModel : BaseViewModel, IDisposable
    {
        #region public variables
        /// <summary>
        /// Passed in by the constructor and handed on to a new OrderListViewModel by the Back
        /// command; the download status view is built from MainViewModel.GlobalDDMObject instead.
        /// </summary>
        public DDM objDdm;
        #endregion

        #region private variables
        private DownloadStatusViewModel _objDownloadStatusViewModel;
        private RelayCommand _browseFolderCommand;
        private RelayCommand _backBtnRelayCommand;
        protected RelayCommand _downloadBtnRelayCommand;
        private RelayCommand _exitRelayCommand;
        /// <summary>
        /// These fields carry results from _loaderWorker_DoWork to
        /// _loaderWorker_RunWorkerCompleted. totalsize is treated as kilobytes, because it is
        /// compared with availablesizeinKB and passed to ConvertKiloBytetoGB.
        /// </summary>
        bool Internetstatus;
        BackgroundWorker _loaderWorker;
        double availablesizeinKB;
        double totalsize;
        bool success;

        /// <summary>
        /// The constructor overwrites this starting value with Constants.DefaultDownloadLocation
        /// through the property setter.
        /// </summary>
        string _txtDownloadLocation = Constants.DownloadLocation;

        bool _isDownloadEnabled = true;
        #endregion

        #region Constructor
        public DownloadLocationViewModel(MainViewModel ObjMainViewModel, DDM objDDM)
        {
            // Goes through the setter, so Constants.DownloadLocation and IsDownloadEnabled are
            // updated only when the default differs from the current field; if they are equal,
            // nothing changes and download stays enabled.
            TxtDownloadLocation = Constants.DefaultDownloadLocation;
            // Clears the shared USB size and brand values each time this screen's view model is
            // created.
            Constants.USBSize = string.Empty;
            Constants.USBBrand = string.Empty;
            mainViewModel = ObjMainViewModel;
            objDdm = objDDM;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Each of these label properties reads App.LanguageInfo on every get; nothing here raises
        /// a change notification for them.
        /// </summary>
        public string SelectDownloadText
        {
            get
            {
                return App.LanguageInfo["txtSelectDownload"];
            }
        }

        public string BrowseText
        {
            get
            {
                return App.LanguageInfo["txtBrowse"];
            }
        }

        public string DownloadText
        {
            get
            {
                return App.LanguageInfo["txtDownload"];
            }
        }

        public string DownloadLocationSampleText
        {
            get
            {
                return App.LanguageInfo["TxtDownloadLocationSample"];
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
        /// Gets and sets  TxtDownloadLocation 
        /// </summary>
        public string TxtDownloadLocation
        {
            get { return _txtDownloadLocation; }
            set
            {
                // Acts only on a real change. The new path is mirrored into
                // Constants.DownloadLocation so code reading that shared value sees the same
                // folder, and a null or empty path disables the download button.
                if (!string.Equals(_txtDownloadLocation, value))
                {
                    _txtDownloadLocation = value;
                    Constants.DownloadLocation = value;
                    OnPropertyChanged("TxtDownloadLocation");
                    if (string.IsNullOrEmpty(value))
                    {
                        IsDownloadEnabled = false;
                        return;
                    }
                    IsDownloadEnabled = true;
                }
            }
        }

        /// <summary>
        /// Raises the change notification on every set, even when the value is the same.
        /// </summary>
        public bool IsDownloadEnabled
        {
            get { return _isDownloadEnabled; }
            set
            {
                _isDownloadEnabled = value;
                OnPropertyChanged("IsDownloadEnabled");
            }
        }

        public MainViewModel mainViewModel { get; set; }
        public List<string> LSTfilePaths { get; set; }
        #endregion



        #region Relay Commands
        public RelayCommand BrowseLSTfilesCommand
        {
            // Created on first read and reused after that.
            get { return _browseFolderCommand ?? (_browseFolderCommand = new RelayCommand(() =>
                {
                    using FolderBrowserDialog dlg = new FolderBrowserDialog();
                    var result = dlg.ShowDialog();

                    if(result == System.Windows.Forms.DialogResult.OK)
                    {
                        // UNC paths starting with \\ get no DriveInfo, so they fall into the error
                        // branch together with removable drives. For example, a folder on a USB
                        // stick reports DriveType.Removable and is rejected, while a folder on the
                        // system disk is accepted.
                        DriveInfo info = dlg.SelectedPath.StartsWith(@"\\") ? null : new DriveInfo(dlg.SelectedPath);
                        if (info != null && info.DriveType != DriveType.Removable)
                        {
                            TxtDownloadLocation = dlg.SelectedPath;
                        }
                        else
                        {
                            mainViewModel.MessageBoxVM.MessageStatus = "DownloadLocation";
                            MessageProperties(App.LanguageInfo["txtSelectDownload"], App.LanguageInfo["NonRemovableDrive"], "", Constants.ExclamatorySymbol, "MessageBodyBgBlueColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                            mainViewModel.IsMessageFlyoutVisible = true;
                            // A rejected folder leaves TxtDownloadLocation unchanged; so does
                            // cancelling the dialog.
                            return;
                        }
                    }      

                }));

            }
            set
            {
                _browseFolderCommand = value;
                OnPropertyChanged("BrowseLSTfilesCommand");
            }
        }


        public RelayCommand DownloadBtnRelayCommand
        {
            get
            {
                // The command can always execute.
                return _downloadBtnRelayCommand ?? (_downloadBtnRelayCommand = new RelayCommand(() =>
                 {

                     // Only null is checked here; an empty path is handled by the setter, which
                     // turns IsDownloadEnabled off.
                     if (TxtDownloadLocation != null)
                     {
                         // A new worker with fresh handlers is built on every click.
                         _loaderWorker = new BackgroundWorker();
                         _loaderWorker.DoWork += _loaderWorker_DoWork;
                         _loaderWorker.RunWorkerCompleted += _loaderWorker_RunWorkerCompleted;

                         // The folder is created before the worker runs, so the free-space query
                         // that follows is given a directory that exists.
                         if (!Directory.Exists(TxtDownloadLocation))
                         {
                             try
                             {
                                 Directory.CreateDirectory(TxtDownloadLocation);
                             }
                             catch (Exception ex)
                             {
                                 Logger.Log("Unable to create the download location.");
                                 if (Constants.IsExtensiveLog)
                                 {
                                     Logger.LogException("Unable to create the download location.", ex);
                                 }
                                 mainViewModel.MessageBoxVM.MessageStatus = "DownloadLocation";
                                 MessageProperties(App.LanguageInfo["txtSelectDownload"], App.LanguageInfo["DownloadLocationError"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                                 mainViewModel.IsMessageFlyoutVisible = true;
                                 return;
                             }
                         }
                         // The loader is shown before the worker starts and is hidden again in
                         // _loaderWorker_RunWorkerCompleted.
                         mainViewModel.IsLoaderVisible = "Visible";
                         _loaderWorker.RunWorkerAsync();

                         
                     }
                     else
                     {
                         mainViewModel.MessageBoxVM.MessageStatus = "DownloadLocation";
                         MessageProperties(App.LanguageInfo["txtSelectDownload"], App.LanguageInfo["DownloadLocationError"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                         mainViewModel.IsMessageFlyoutVisible = true;
                     }




                 }, () => true));
            }
            set
            {
                _downloadBtnRelayCommand = value;
                OnPropertyChanged("DownloadBtnRelayCommand");
            }
        }

        /// <summary>
        /// Decides the next step from the fields set in DoWork. The comparison is strict: totalsize
        /// 8,388,608 KB against 10,485,760 KB free continues to the internet check, but equal sizes
        /// are treated as insufficient.
        /// </summary>
        private void _loaderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mainViewModel.IsLoaderVisible = "Hidden";
            if (success)
            {
                if (totalsize < availablesizeinKB)
                {
                    // The internet check runs inside this completed handler, after the size check
                    // has passed.
                    Internetstatus = MainViewModel.IsInternetAvailable();
                    if (Internetstatus)
                    {
                       
                            // The view switch is queued on the application dispatcher at normal
                            // priority.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>

                            {
                                mainViewModel.ContentControlView = new DownloadStatus();
                                mainViewModel.Downloadlocation = TxtDownloadLocation;
                                // The next view model is given the global DDM object, not objDdm.
                                _objDownloadStatusViewModel = new DownloadStatusViewModel(mainViewModel, MainViewModel.GlobalDDMObject);

                                mainViewModel.ContentControlView.DataContext = _objDownloadStatusViewModel;

                                MenuItems objMenuItems = new MenuItems();
                                // "Download Status" is the menu entry that ShowHide receives for
                                // the new screen.
                                objMenuItems.ShowHide(mainViewModel, "Download Status");
                                
                            }));
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>

                        {
                            // In this branch MessageStatus holds a full sentence rather than a
                            // short key such as "DownloadLocation", and both OK and NO buttons are
                            // shown.
                            mainViewModel.MessageBoxVM.MessageStatus = "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.";
                            MessageProperties(App.LanguageInfo["InternetFailureHeader"], App.LanguageInfo["InternetFailure"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true,App.LanguageInfo["txtOK"],App.LanguageInfo["txtNO"]);                        
                            mainViewModel.IsMessageFlyoutVisible = true;
                        }));
                    }
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>

                    {
                        // The storage and location failure branches set RequestPage to "Login"
                        // instead of setting MessageStatus.
                        mainViewModel.MessageBoxVM.RequestPage = "Login";
                        // The required size is shown in GB; for example, totalsize 5,000,000 KB is
                        // formatted as "4.76 GB".
                        MessageProperties(string.Format(App.LanguageInfo["InsufficientStorage"], ConvertKiloBytetoGB(totalsize) + " GB"), "", "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }));
                }
            }
            else
            {
                // Reached when the free-space query did not report success.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>

                {
                    mainViewModel.MessageBoxVM.RequestPage = "Login";
                    MessageProperties(App.LanguageInfo["txtSelectDownload"], App.LanguageInfo["DownloadLocationError"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                    mainViewModel.IsMessageFlyoutVisible = true;
                }));
            }
        }

        /// <summary>
        /// Runs on the worker thread. availablesizeinKB is reset to 0 first, so a run that gets no
        /// free-space figure compares the total against 0.
        /// </summary>
        private void _loaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                availablesizeinKB = 0;
                totalsize = GetRecoveryInfoFileSize();
                ulong FreeBytesAvailableToCaller;
                ulong totalNumberOfBytes;
                ulong totalNumberOfFreeBytes;
                success = MainViewModel.GetDiskFreeSpaceEx(TxtDownloadLocation, out FreeBytesAvailableToCaller, out totalNumberOfBytes, out totalNumberOfFreeBytes);
                // Zero bytes available leaves availablesizeinKB at 0, so any positive totalsize
                // fails the later check.
                if(FreeBytesAvailableToCaller > 0)
                {
                    // Converts bytes to kilobytes; for example, 21,474,836,480 bytes free becomes
                    // 20,971,520 KB.
                    availablesizeinKB = (FreeBytesAvailableToCaller / 1024.0);
                }                           
            }
            catch(Exception ex)
            {
                // Exceptions are logged and not rethrown, so the completed handler still runs and
                // decides from the field values.
                mainViewModel.IsLoaderVisible = "Hidden";
                Logger.Log("Exception at calculating selected folder free space.");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Exception at calculating selected folder free space.", ex);
                }
            }
        }

        /// <summary>
        /// Copies the given texts and button settings into the main view model's message box; the
        /// caller then sets IsMessageFlyoutVisible. color is a resource key looked up in
        /// resourceDictionary and cast to Brush. The hyperlink is always hidden, and IsGridTabStop
        /// is cleared even when MessageBoxVM is null.
        /// </summary>
        public void MessageProperties(string heading, string message, string note, string symbol, string color, bool yesVisible, bool exitVisible,string yes,string exit)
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

        public RelayCommand BackBtnRelayCommand
        {
            get
            {
                return _backBtnRelayCommand ?? (_backBtnRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // Back builds a new order list view and a new OrderListViewModel on each
                        // use, passing objDdm, and selects the "Select Orders" menu entry.
                        mainViewModel.ContentControlView = new OrderList();
                        mainViewModel.objOrderListVM = new OrderListViewModel(mainViewModel,objDdm);

                        mainViewModel.ContentControlView.DataContext = mainViewModel.objOrderListVM;
                        MenuItems objMenuItems = new MenuItems();
                        objMenuItems.ShowHide(mainViewModel, "Select Orders");
                    }
                    catch (Exception ex)
                    {

                    }
                    
                }, () => true));
            }
        }

        /// <summary>
        /// Divides by 1,048,576 (1024 × 1024) and truncates, without rounding, to two decimals; for
        /// example, 5,000,000 KB gives 4.768… and then 4.76.
        /// </summary>
        public double ConvertKiloBytetoGB(double drivekbyteSize)
        {
            double drivegbyteSize = 0;
            try
            {
                drivegbyteSize = (drivekbyteSize / 1048576);
            }
            catch (Exception ex)
            {
                Logger.Log("There was error while Converting KiloByte to GB");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("USB size convertion failed", ex);
                }
            }
            return Math.Truncate(drivegbyteSize * 100) / 100;
        }

        public RelayCommand ExitRelayCommand
        {
            get
            {
                return _exitRelayCommand ?? (_exitRelayCommand = new RelayCommand(() =>
                {
                    try
                    {

                        // Only asks for confirmation: it sets MessageStatus to "Exit" and shows
                        // Yes and No buttons; this command itself closes nothing.
                        mainViewModel.MessageBoxVM.MessageStatus = "Exit";
                        MessageProperties(App.LanguageInfo["ApplicationExitConfirmationHeading"], App.LanguageInfo["ApplicationExitConfirmation"], "", Constants.QuestionSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }
                    catch (Exception ex)
                    {

                    }
                }, () => true));
            }
        }

        #endregion

        public void Dispose()
        {
        }


        /// <summary>
        /// Adds up Size over the recovery FileList of MainViewModel.GlobalDDMObject. An empty list
        /// gives 0, and any exception along the chain is logged and also gives 0; with a total of
        /// 0, the storage check passes whenever any free space was found.
        /// </summary>
        public double GetRecoveryInfoFileSize()
        {
            double recdownloadsize = 0.0;

            try
            {
                recdownloadsize = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList.Sum(x => x.Size);
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Exception when calculating recovery download size:", ex);
                }
                Logger.Log("Exception when calculating recovery download size");
            }
            return recdownloadsize;
        }

    }
}
