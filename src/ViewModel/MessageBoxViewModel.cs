/*
 * Backs the main window's message flyout: it holds the heading, message, note, symbol, button
 * captions, visibility flags and background brush the view binds to, and each setter raises a
 * change notification. The Yes and Exit commands act on the user's answer. For a "BurnUSB" request
 * they match the burn view model's MessageStatus; otherwise they match this object's own
 * MessageStatus. They then hide the flyout, re-enable the grid and either stop the create-USB
 * worker, switch screens through MenuItems.ShowHide, start more work or shut the application down.
 * RequestPage and the matching status must be set before the user clicks, and only the constructor
 * taking a MainViewModel leaves the commands usable.
 */
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.View;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using DiscUtils.Iso9660;
using System.Runtime.ExceptionServices;
namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// Every bindable setter passes its own property name to the inherited OnPropertyChanged as a
    /// string literal, so renaming a property means changing that literal too, or the view stops
    /// refreshing that value.
    /// </summary>
    public class MessageBoxViewModel : BaseViewModel
    {
        #region "Variable Declaration"

        #region "KeyWord "Private""

        /// <summary>
        /// Backing field for IsTabStop; nothing else in this class reads or writes it.
        /// </summary>
        private bool _isTabStop;

        /****Variable for holding alert heading value***/
        private string _alertHeading;

        /****Variable for holding alert message value***/
        private string _alertMessage;

        /*** Variable for holding the user note value ***/
        private string _alertNote;

        /*** Variable for holding the exclamation symbol value ***/
        private string _alertSymbol;

        /*** Variable for holding the yes button value ***/
        private string _yesText;

        /*** Variable for holding the exit button value ***/
        private string _exitText;

        /*** Variable for holding the main window title value ***/
        private string _txtHeaderTitleAutomation;

        /*** Variable for Yes Button visibility ***/
        private bool _isYesVisible;

        /*** Variable for Exit Button visibility ***/
        private bool _isExitVisible;

        /*** Variable for Hyperlink  visibility ***/
        private bool _isHyperlinkVisible;

        /*** Variable for Hyperlink Message ***/
        private string _alertHyperlinkMessage;

        /*** Variable for Hyperlink  ***/
        private string _alertHyperlink;

        #endregion "Private"

        #region "NON KeyWord"

        /// <summary>
        /// Instance of DDM object
        /// </summary>
        public DDM objDDM = new DDM();

        /// <summary>
        /// Instance of USB wherein the selected USB is saved into it
        /// </summary>
        private USB objUsb = new USB();

        /// <summary>
        ///  Instance of MainViewModel
        /// </summary>
        private MainViewModel mainVM;

        /* ***Flag for holding whether confirmation popup Yes clicked or not *** */
        private bool _OkFlag;

        /// <summary>
        /// Name of the screen that raised the popup. The commands compare it with "BurnUSB" and
        /// "Login" using ==, which is case-sensitive, unlike the ordinal ignore-case matching used
        /// for the status strings.
        /// </summary>
        private string _RequestPage;

        /// <summary>
        ///  Instance of Menu Items
        /// </summary>
        private MenuItems menuItems;

        //Background color for the popup message
        private Brush backgroundColor = Brushes.DarkSeaGreen;

        /// <summary>
        /// Built on first access by UserGuideRelayCommand and reused after that.
        /// </summary>
        private RelayCommand _userGuideRelayCommand;

        #endregion "NONKeyword"

        /// <summary>
        /// Starts empty, so until a caller sets MessageStatus no status branch matches. For a
        /// request other than "BurnUSB", Yes then only closes the flyout, while Exit falls through
        /// to its final else and shuts down, unless RequestPage is "Login", which also shuts down.
        /// </summary>
        private string _messageStatus = string.Empty;

        #endregion "Variable Declaration"

        #region "CommandBinding"

        #region "onload"

        #endregion "Buttons"

        #endregion "CommandBinding"

        #region "Method"

        /// <summary>
        /// Load default constructor
        /// </summary>
        public MessageBoxViewModel()
        { }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="objMainViewModel"></param>
        public MessageBoxViewModel(MainViewModel objMainViewModel)
        {
            // Every command body dereferences mainVM. An instance made with the parameterless
            // constructor leaves it null, so clicking any button on such an instance throws
            // NullReferenceException.
            mainVM = objMainViewModel;
            // The only place menuItems is created. The screen switches in both commands call
            // ShowHide on it, so they also need this constructor.
            menuItems = new MenuItems();
        }

        #region Hide message popup

        /// <summary>
        /// Relay command for Dismiss button
        /// </summary>
        private RelayCommand dismissFlyoutCommand;

        /// <summary>
        /// Triggers click event on Dismiss button.
        /// </summary>
        public RelayCommand DismissFlyoutCommand
        {
            // The command is created once and cached, so the binding always sees the same
            // instance.
            get
            {
                return dismissFlyoutCommand ?? (dismissFlyoutCommand = new RelayCommand(() =>
                {
                    // Only hides the flyout. Unlike Yes and Exit, it does not re-enable the grid
                    // or its tab stop, so the caller must restore those if it disabled them.
                    mainVM.IsMessageFlyoutVisible = false;
                }));
            }
        }

        public RelayCommand UserGuideRelayCommand
        {
            get
            {
                // CanExecute always returns true, so the user-guide link is never disabled.
                return _userGuideRelayCommand ?? (_userGuideRelayCommand = new RelayCommand(() =>
                {
                    // Opens Constants.UserguideURL through USBComponentManager, passing an empty
                    // string as the second argument.
                    USBComponentManager.OpenUrlDefaultBrowser(Constants.UserguideURL, "");
                }, () => true));
            }
        }

        #endregion Hide message popup

        /// <summary>
        /// Object of popup yes clicked or not
        /// </summary>
        public bool OkFlag
        {
            // No code in this class reads or sets this flag; it only raises notifications when
            // someone else sets it.
            get
            {
                return _OkFlag;
            }
            // Raises "OkFlag" on every assignment, even when the value is unchanged.
            set
            {
                _OkFlag = value;
                OnPropertyChanged("OkFlag");
            }
        }

        /// <summary>
        /// Object to know the request user requested.
        /// </summary>
        public string RequestPage
        {
            // Read by both commands to pick which status source to match: the burn view model's
            // status for "BurnUSB", otherwise this object's own MessageStatus.
            get
            {
                return _RequestPage;
            }
            // Raises "RequestPage" on every assignment, even when the value is unchanged.
            set
            {
                _RequestPage = value;
                OnPropertyChanged("RequestPage");
            }
        }

        /// <summary>
        /// Configure the possible action for Yes button
        /// </summary>
        private RelayCommand yesRelayCommand;

        /// <summary>
        /// Key for the non-BurnUSB branches of both commands. String.Compare with OrdinalIgnoreCase
        /// ignores only letter case, so the stored text must otherwise match a literal exactly,
        /// down to spaces and punctuation. For example, "no orders" matches "No Orders", but "No
        /// Orders " with a trailing space matches nothing.
        /// </summary>
        public string MessageStatus
        {
            get
            {
                return _messageStatus;
            }
            // Raises "MessageStatus" on every assignment, even when the value is unchanged.
            set
            {
                _messageStatus = value;
                OnPropertyChanged("MessageStatus");
            }
        }

        /// <summary>
        /// Positive answer. These four resets run before any matching, so even an unrecognised
        /// status leaves the flyout closed, the grid enabled and focusable, and the loader hidden.
        /// </summary>
        public RelayCommand YesRelayCommand
        {
            get
            {
                // The command is created on first access and cached; its lambda reads RequestPage
                // and the statuses at click time, not at creation time.
                return yesRelayCommand ?? (yesRelayCommand = new RelayCommand(() =>
                {
                    mainVM.IsMessageFlyoutVisible = false;
                    mainVM.IsGridTabStop = true;
                    mainVM.IsGridEnabled = true;
                    // IsLoaderVisible takes the string "Hidden" rather than a bool or Visibility
                    // value.
                    mainVM.IsLoaderVisible = "Hidden";
                    // Statuses for the burn screen are read from
                    // mainVM.objBurnUSBVM.MessageStatus, not from this object's MessageStatus, so
                    // the burn view model must have set its own status before showing the popup.
                    if (RequestPage == "BurnUSB")
                    {
                        // The user agreed to partition the drive. The acceptance flag is set and
                        // the menu switched to "CreateUSB" before the worker starts, so both are
                        // already in place when background work begins.
                        if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CreatePartitions, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.objBurnUSBVM.isPartitioningAccepted = true;
                            menuItems.ShowHide(mainVM, "CreateUSB");
                            // "Partitioning" reaches the worker's DoWork handler as e.Argument.
                            // RunWorkerAsync throws InvalidOperationException if this worker is
                            // still busy from an earlier run.
                            mainVM.objBurnUSBVM.createUSBWorker.RunWorkerAsync("Partitioning");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.SuccessfullyCreated, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // After a successful creation, Yes moves on to a second popup asking
                            // whether to delete the ISO. That popup's answer comes back here as
                            // DeleteISOInformation.
                            mainVM.objBurnUSBVM.DeleteISOConfirmation();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.DeleteISOInformation, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Confirmed deletion passes the recovery file list held by the burn
                            // view model's own DDM object, not the objDDM field of this class.
                            mainVM.objBurnUSBVM.DeleteISOImages(mainVM.objBurnUSBVM.objDDM.Recovery.FileList);
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.PartitionFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Failure acknowledgement. The worker is stopped only if it exists:
                            // CancelAsync just requests cancellation, and Dispose follows at once.
                            // The user is then returned to USB selection so another attempt can
                            // start.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            // Back to the USB selection step so the user can retry with the same
                            // or a different drive.
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.FormatFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Same stop-and-return handling as PartitionFailed, applied after a
                            // format failure.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CopyFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Same stop-and-return handling, applied after a copy failure. Exit on
                            // this same status shuts down instead.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.Driveisinuse, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Drive in use: stop the worker and return to USB selection so a free
                            // drive can be chosen.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.FileSizeExceededwithFAT32, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // File too large for FAT32: stop the worker and return to USB
                            // selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.PathTooLong, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // PathTooLong returns to recovery selection without touching the
                            // worker.
                            menuItems.ShowHide(mainVM, "SelectRecovery");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "Failed to extract Recovery file.", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The two extraction-failure checks use literal strings instead of
                            // Constants. They only match when MessageStatus holds exactly that
                            // text, ignoring case; both then send the user back to recovery
                            // selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectRecovery");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "Failed to extract file: {0}", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Same stop-and-return-to-recovery handling as the other extraction
                            // failure, matched on its own literal text.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectRecovery");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.NoUSBFound, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // With no USB found, Yes leads back to recovery selection only outside
                            // DMT mode. In DMT mode the click just closes the flyout through the
                            // shared resets above.
                            if (!Constants.IsDMT)
                            {
                                menuItems.ShowHide(mainVM, "SelectRecovery");
                            }
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.DriveDetectionError, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            // IsUSBUnPlugged is cleared before the screen switch, so the USB
                            // selection page starts without the unplugged state set.
                            mainVM.objBurnUSBVM.IsUSBUnPlugged = false;
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "Exit", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            // The worker is stopped before Application.Current.Shutdown, so
                            // shutdown is only requested after cancellation has been signalled.
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "ValidationFailed", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // ValidationFailed stops the worker but switches no screen, so the
                            // user stays on the burn page.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // Outside the burn screen, this object's own MessageStatus decides the
                        // action. "Exit" here means the user confirmed quitting.
                        if (string.Compare(MessageStatus, "Exit", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (Constants.IsDMT)
                            {
                                // Only DMT mode logs the close before shutting down.
                                Logger.Log("Application Closed");
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(MessageStatus, "You are currently downloading this order in the other system.Do you want to Cancel that download ?", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Confirming cancellation of a download running on another system
                            // hands off to the order list, passing 1 to InitiateWorker. The
                            // following three lines repeat resets already done at the top of the
                            // command.
                            mainVM.objOrderListVM.InitiateWorker(1);
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "Cancel", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Confirmed cancel passes the download view model's own mainViewModel
                            // reference to CancelDownload, rather than this class's mainVM.
                            mainVM.DownloadStatusVM.CancelDownload(mainVM.DownloadStatusVM.mainViewModel);
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "fnf", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // "fnf", "invalid", the lost-connection message and "DownloadLocation"
                            // are acknowledge-only. Their bodies repeat the shared resets, and the
                            // result would be the same if they matched nothing.
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "invalid", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "DownloadLocation", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "No Orders", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                            // For "No Orders", Yes opens Constants.ESupportURL in the default
                            // browser after closing the flyout.
                            USBComponentManager.OpenUrlDefaultBrowser(Constants.ESupportURL, "");
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Configure the possible action for Exit button
        /// </summary>
        private RelayCommand exitRelayCommand;

        /// <summary>
        /// Negative or dismiss answer. Unlike Yes, it does not reset IsLoaderVisible, so a loader
        /// left visible by the caller stays visible.
        /// </summary>
        public RelayCommand ExitRelayCommand
        {
            get
            {
                // Built on first access and cached, like the other commands.
                return exitRelayCommand ?? (exitRelayCommand = new RelayCommand(() =>
                {
                    mainVM.IsMessageFlyoutVisible = false;
                    mainVM.IsGridEnabled = true;
                    mainVM.IsGridTabStop = true;
                    // The same status can mean opposite things here and in Yes. For example,
                    // CreatePartitions starts partitioning on Yes, but on Exit it cancels and
                    // returns to USB selection.
                    if (RequestPage == "BurnUSB")
                    {
                        // These two assignments repeat the resets done just above.
                        mainVM.IsGridEnabled = true;
                        mainVM.IsGridTabStop = true;
                        if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.NoUSBFound, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // With no USB found, Exit closes the application. Yes, for the same
                            // status, instead stays in the app and may go to recovery selection.
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.USBUnplugged, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The worker is stopped and disposed before IsUSBUnPlugged is cleared
                            // and the screen changes, so no worker is left running behind the
                            // selection page.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            // Clearing IsUSBUnPlugged before ShowHide lets the selection page
                            // start without the unplugged state set.
                            mainVM.objBurnUSBVM.IsUSBUnPlugged = false;
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.ISOFilenotFound, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            // Missing ISO: outside DMT mode, the user goes back to choose a
                            // recovery image; in DMT mode, back to USB selection.
                            if (!Constants.IsDMT)
                            {
                                menuItems.ShowHide(mainVM, "SelectRecovery");
                            }
                            else
                            {
                                menuItems.ShowHide(mainVM, "SelectUSB");
                            }
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.InsufficientPartitionSize, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Insufficient partition size is routed the same way as a missing ISO:
                            // recovery selection outside DMT mode, USB selection inside it.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            if (!Constants.IsDMT)
                            {
                                menuItems.ShowHide(mainVM, "SelectRecovery");
                            }
                            else
                            {
                                menuItems.ShowHide(mainVM, "SelectUSB");
                            }
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CorruptedISO, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A corrupted ISO is routed the same way, after the worker is stopped.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            if (!Constants.IsDMT)
                            {
                                menuItems.ShowHide(mainVM, "SelectRecovery");
                            }
                            else
                            {
                                menuItems.ShowHide(mainVM, "SelectUSB");
                            }
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CreatePartitions, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Declining partitioning stops any worker and returns to USB
                            // selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.SuccessfullyCreated, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Exit on the success popup ends the application after stopping the
                            // worker. Yes on it leads to the ISO deletion question instead.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.DeleteISOInformation, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Declining ISO deletion also ends the application.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.ISOnotfoundforDelete, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // If no ISO was found to delete, Exit ends the application after
                            // stopping any worker.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.PartitionFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Partition failure is handled the same way as in Yes: stop the worker
                            // and return to USB selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.FormatFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Format failure is also handled as in Yes: stop the worker and return
                            // to USB selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CopyFailed, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // CopyFailed diverges from Yes: Exit shuts the application down, while
                            // Yes returns to USB selection.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.Driveisinuse, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Drive in use: stop the worker and return to USB selection, matching
                            // the Yes branch.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.CorruptedMETAFile, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A corrupted metadata file sends the user back to recovery selection
                            // without touching the worker.
                            menuItems.ShowHide(mainVM, "SelectRecovery");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.DriveDetectionError, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Drive detection error: stop the worker, clear IsUSBUnPlugged, then
                            // return to USB selection, in that order.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            mainVM.objBurnUSBVM.IsUSBUnPlugged = false;
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "USB validation failed.\nList of files that failed MD5 check are displayed below:", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // This literal contains a newline. It only matches a status holding
                            // that exact two-line text, ignoring case, and then shuts down after
                            // stopping the worker.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "LST files does not exist in the location.", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A missing LST file ends the application after stopping any worker.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, Constants.ISOFilenotFoundwithEXE, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A missing ISO in this variant of the check ends the application,
                            // unlike ISOFilenotFound above, which returns to a selection page.
                            if (mainVM.objBurnUSBVM.createUSBWorker != null)
                            {
                                mainVM.objBurnUSBVM.createUSBWorker.CancelAsync();
                                mainVM.objBurnUSBVM.createUSBWorker.Dispose();
                            }
                            Application.Current.Shutdown();
                        }

                        else if (string.Compare(mainVM.objBurnUSBVM.MessageStatus, "Exit", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // For "Exit", this return leaves the command with only the flyout
                            // hidden and the grid re-enabled. The fallback below is skipped.
                            return;
                        }
                        else
                        {
                            // Any other burn status rebuilds the burn screen: a new view, a new
                            // BurnUSBViewModel from MainViewModel.GlobalDDMObject, then the
                            // binding of the two. The view model must be assigned before
                            // DataContext is set, or the view would bind to the old one.
                            mainVM.ContentControlView = new BurnUSB();
                            mainVM.objBurnUSBVM = new BurnUSBViewModel(mainVM, MainViewModel.GlobalDDMObject);
                            mainVM.ContentControlView.DataContext = mainVM.objBurnUSBVM;
                            menuItems.ShowHide(mainVM, "SelectUSB");
                        }
                    }
                    else
                    {
                        // Outside the burn screen, an expired order leaves no way forward, so Exit
                        // closes the application.
                        if (string.Compare(MessageStatus, "Order Expired", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(MessageStatus, "Exit", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // For "Exit", the Exit button means "don't quit", so the flyout is
                            // only closed. Yes on the same status shuts down.
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "Get latest Version", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The "Get latest Version" popup closes the application on Exit.
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(MessageStatus, "You are currently downloading this order in the other system.Do you want to Cancel that download ?", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                            // Declining to cancel the other system's download rebuilds the order
                            // list with this class's objDDM, a fresh DDM made at field
                            // initialisation. The menu switch uses a new local MenuItems and the
                            // key "Select Orders", which contains a space.
                            mainVM.ContentControlView = new OrderList();
                            mainVM.objOrderListVM = new OrderListViewModel(mainVM, objDDM);
                            mainVM.ContentControlView.DataContext = mainVM.objOrderListVM;
                            MenuItems _menuItems = new MenuItems();
                            _menuItems.ShowHide(mainVM, "Select Orders");
                        }
                        else if (string.Compare(MessageStatus, "Cancel", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mainVM.IsMessageFlyoutVisible = false;
                            // Declining a cancel re-enables the download screen's Cancel button so
                            // the user can ask again later.
                            mainVM.DownloadStatusVM.IsCancelEnabled = true;
                            mainVM.IsGridEnabled = true;
                            mainVM.IsGridTabStop = true;
                        }
                        else if (string.Compare(MessageStatus, "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // On the lost-connection message, Exit shuts down, while Yes for the
                            // same text only dismisses.
                            Application.Current.Shutdown();
                        }
                        else if (RequestPage == "Login")
                        {
                            // RequestPage is checked only after the status literals above. A
                            // "Login" popup whose status matches one of those literals therefore
                            // follows that branch; any other status on "Login" shuts down.
                            Application.Current.Shutdown();
                        }
                        else if (string.Compare(MessageStatus, Constants.USBUnplugged, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // An unplugged USB outside the burn screen just closes the flyout; the
                            // grid was already re-enabled at the top.
                            mainVM.IsMessageFlyoutVisible = false;
                        }
                        else
                        {
                            // Any unmatched status ends the application, including the initial
                            // empty MessageStatus. A caller that wants Exit to only dismiss must
                            // use one of the literals above.
                            Application.Current.Shutdown();
                        }
                    }
                }));
            }
        }

        #endregion "Method"

        #region "Get and Set Methods"

        /// <summary>
        /// Bind the alert heading value
        /// </summary>
        public string AlertHeading
        {
            // Plain notifying property; the setter raises "AlertHeading" even if the value is
            // unchanged.
            get
            {
                return _alertHeading;
            }
            set
            {
                _alertHeading = value;
                OnPropertyChanged("AlertHeading");
            }
        }

        /// <summary>
        /// Bind the alert message value
        /// </summary>
        public string AlertMessage
        {
            // Also set by the three popup helpers below, which raise this notification a second
            // time after the setter has already raised it.
            get
            {
                return _alertMessage;
            }
            set
            {
                _alertMessage = value;
                OnPropertyChanged("AlertMessage");
            }
        }

        /// <summary>
        /// Bind the alert note value
        /// </summary>
        public string AlertNote
        {
            // Plain notifying property; the setter raises "AlertNote" on every assignment.
            get
            {
                return _alertNote;
            }
            set
            {
                _alertNote = value;
                OnPropertyChanged("AlertNote");
            }
        }

        /// <summary>
        /// Bind the alert symbol
        /// </summary>
        public string AlertSymbol
        {
            // FailedPopup sets this to Constants.CrossSymbol. SuccessPopup and InformationPopup
            // leave it unchanged.
            get
            {
                return _alertSymbol;
            }
            set
            {
                _alertSymbol = value;
                OnPropertyChanged("AlertSymbol");
            }
        }

        /// <summary>
        /// Bind the yes text value
        /// </summary>
        public string YesText
        {
            // Caption for the button bound to YesRelayCommand.
            get
            {
                return _yesText;
            }
            set
            {
                _yesText = value;
                OnPropertyChanged("YesText");
            }
        }

        /// <summary>
        /// Bind the exit text value
        /// </summary>
        public string ExitText
        {
            // Caption for the button bound to ExitRelayCommand.
            get
            {
                return _exitText;
            }
            set
            {
                _exitText = value;
                OnPropertyChanged("ExitText");
            }
        }

        /// <summary>
        /// Bind the main window title
        /// </summary>
        public string TxtHeaderTitleAutomation
        {
            get
            {
                // The getter always returns the localized title from App.LanguageInfo. The setter
                // only stores the field and raises the notification, which makes bindings re-read
                // that localized value.
                return App.LanguageInfo["txtMainHeaderTitle"];
            }
            set
            {
                _txtHeaderTitleAutomation = value;
                OnPropertyChanged("TxtHeaderTitleAutomation");
            }
        }

        /// <summary>
        /// Bind the exit button visibility
        /// </summary>
        public bool IsExitVisible
        {
            // Visibility flag for the Exit button; the setter raises "IsExitVisible" on every
            // assignment.
            get
            {
                return _isExitVisible;
            }
            set
            {
                _isExitVisible = value;
                OnPropertyChanged("IsExitVisible");
            }
        }

        /// <summary>
        /// Bind the hyperlink visibility
        /// </summary>
        public bool IsHyperlinkVisible
        {
            get
            {
                // Visibility flag for the hyperlink; the setter raises "IsHyperlinkVisible" on
                // every assignment.
                return _isHyperlinkVisible;
            }
            set
            {
                _isHyperlinkVisible = value;
                OnPropertyChanged("IsHyperlinkVisible");
            }
        }

        /// <summary>
        /// Bind the hyperlink message value
        /// </summary>
        public string AlertHyperlinkMessage
        {
            get
            {
                // Returns the localized "txtUserGuideMessage" text from App.LanguageInfo; the
                // setter's field is not used by the getter.
                return App.LanguageInfo["txtUserGuideMessage"];
            }
            set
            {
                _alertHyperlinkMessage = value;
                OnPropertyChanged("AlertHyperlinkMessage");
            }
        }

        /// <summary>
        /// Bind the hyperlink value
        /// </summary>
        public string AlertHyperlink
        {
            get
            {
                // Returns the localized "txtClickHere" text; clicking the link is expected to run
                // UserGuideRelayCommand.
                return App.LanguageInfo["txtClickHere"];
            }
            set
            {
                _alertHyperlink = value;
                OnPropertyChanged("AlertHyperlink");
            }
        }

        /// <summary>
        /// Display a popup in boxstatusbar while success action happens
        /// </summary>
        /// <param name="message"></param>
        public void SuccessPopup(string message)
        {
            // Only the message changes. The other notifications make bindings re-read the current
            // symbol and brush, so after a FailedPopup the failure brush and cross symbol stay in
            // place until something sets them again.
            AlertMessage = message;
            OnPropertyChanged("AlertMessage");
            OnPropertyChanged("SymbolText");
            OnPropertyChanged("BackgroundColor");
        }

        /// <summary>
        /// Display a popup in boxstatusbar while failed action happens
        /// </summary>
        /// <param name="message"></param>
        public void FailedPopup(string message)
        {
            AlertMessage = message;
            // The symbol is set before the brush, and the explicit notifications after the setters
            // repeat ones the setters already raised.
            AlertSymbol = Constants.CrossSymbol;
            // The brush comes from mainVM.resourceDictionary under
            // "FailureMessageBoxBackgroundColorBrush". The cast throws InvalidCastException if
            // that resource is not a Brush, and this line needs mainVM set by the parameterized
            // constructor.
            BackgroundColor = (Brush)mainVM.resourceDictionary["FailureMessageBoxBackgroundColorBrush"];
            OnPropertyChanged("AlertMessage");
            OnPropertyChanged("SymbolText");
            OnPropertyChanged("BackgroundColor");
        }

        /// <summary>
        /// Display a popup in boxstatusbar while information happens
        /// </summary>
        /// <param name="message"></param>
        public void InformationPopup(string message)
        {
            // Same effect as SuccessPopup: the message changes, and symbol and brush keep whatever
            // values they had last.
            AlertMessage = message;
            OnPropertyChanged("AlertMessage");
            OnPropertyChanged("SymbolText");
            OnPropertyChanged("BackgroundColor");
        }

        /// <summary>
        /// Bind the yes button visibility
        /// </summary>
        public bool IsYesVisible
        {
            // Visibility flag for the Yes button, set separately from IsExitVisible, so a popup
            // can show either button or both.
            get
            {
                return _isYesVisible;
            }
            set
            {
                _isYesVisible = value;
                OnPropertyChanged("IsYesVisible");
            }
        }

        /// <summary>
        /// Bind the popup background color
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                // Starts as DarkSeaGreen and changes only through this setter or FailedPopup.
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Keyboard focus flag for the popup; this class only stores it and raises "IsTabStop".
        /// </summary>
        public bool IsTabStop
        {
            get { return _isTabStop; }
            set
            {
                _isTabStop = value;
                OnPropertyChanged("IsTabStop");
            }
        }

        #endregion Get and Set Methods
    }
}
