/*
 * Downloads every recovery file of the selected order on a BackgroundWorker into
 * Constants.DownloadLocation, resuming a leftover temp file with an HTTP Range request, checking
 * each finished file against its MD5 and only then renaming it to its final name. DoWork calls
 * DownloadFile for each missing file. ProgressChanged copies the file name and percentages into
 * the bound properties. RunWorkerCompleted reads the failure and failedFileName fields set by
 * DoWork to pick an error flyout or the BurnUSB screen. The Cancel button opens a confirmation
 * flyout, and CancelDownload asks the worker to stop and returns to Options at once. Progress is
 * posted to the web service at start, after each newly downloaded file and at order completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.View;
using File = USBRecoveryCreator.Model.File;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// Download status screen: downloads the recovery files of the selected order into Constants.DownloadLocation,
    /// then opens the BurnUSB screen on the downloaded META file.
    /// </summary>
    public class DownloadStatusViewModel : BaseViewModel
    {
        #region private variables
        /// <summary>
        /// Holds the DownloadResponse file list read by DoWork and the EntitlementResponse session
        /// id that DownloadFile adds to every request URL.
        /// </summary>
        private readonly DDM objDdm;
        /// <summary>
        /// Built and started in the constructor; CancelDownload and RunWorkerCompleted both read
        /// its cancellation state.
        /// </summary>
        private readonly BackgroundWorker downloadWorker;
        /// <summary>
        /// Hashes each finished temp file before it is renamed to its final name.
        /// </summary>
        private readonly MD5Cryptography md5Cyrpto = new MD5Cryptography();
        private RelayCommand _cancelRelayCommand;
        private string _currentFileName;
        private int _fileProgress;
        private int _overallProgress;
        /// <summary>
        /// Starts true so Cancel can be pressed as soon as the screen shows.
        /// </summary>
        private bool _isCancelEnabled = true;

        /* What stopped the download: null, Constants.InternetFailure or "invalid" (MD5 check failed) */
        private string failure;

        /* The file whose MD5 check failed */
        private string failedFileName;
        #endregion

        #region Constructor
        /// <summary>
        /// Registers the view model as mainViewModel.DownloadStatusVM and starts downloading the files of ddm.DownloadResponse.
        /// </summary>
        /// <param name="mainViewModel">the main view model</param>
        /// <param name="ddm">the DDM holding the download response and the session</param>
        public DownloadStatusViewModel(MainViewModel mainViewModel, DDM ddm)
        {
            // Set before the worker starts, because RunWorkerCompleted and MessageProperties use
            // mainViewModel.
            this.mainViewModel = mainViewModel;
            // Lets the message flyout reach this instance, for example to call CancelDownload when
            // Yes is pressed.
            mainViewModel.DownloadStatusVM = this;
            objDdm = ddm;

            downloadWorker = new BackgroundWorker();
            // Needed because DownloadFile calls ReportProgress; without it the worker throws
            // InvalidOperationException.
            downloadWorker.WorkerReportsProgress = true;
            // Needed because CancelDownload calls CancelAsync, which would otherwise throw
            // InvalidOperationException.
            downloadWorker.WorkerSupportsCancellation = true;
            downloadWorker.DoWork += DownloadWorker_DoWork;
            downloadWorker.ProgressChanged += DownloadWorker_ProgressChanged;
            downloadWorker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
            // Creating the view model starts the download; there is no separate start call.
            downloadWorker.RunWorkerAsync();
        }
        #endregion

        #region public properties
        /// <summary>
        /// The main view model.
        /// </summary>
        public MainViewModel mainViewModel { get; set; }

        /// <summary>
        /// Heading of the screen.
        /// </summary>
        public string DownloadText
        {
            get
            {
                // Read from the language table on every get, so the text follows App.LanguageInfo.
                return App.LanguageInfo["txtDownload"];
            }
        }

        /// <summary>
        /// Text of the Cancel button.
        /// </summary>
        public string CancelText
        {
            get
            {
                return App.LanguageInfo["txtCancel"];
            }
        }

        /// <summary>
        /// Name of the file being downloaded.
        /// </summary>
        public string CurrentFileName
        {
            get { return _currentFileName; }
            set
            {
                _currentFileName = value;
                OnPropertyChanged("CurrentFileName");
            }
        }

        /// <summary>
        /// Progress of the file being downloaded (0-100).
        /// </summary>
        public int FileProgress
        {
            get { return _fileProgress; }
            set
            {
                _fileProgress = value;
                OnPropertyChanged("FileProgress");
            }
        }

        /// <summary>
        /// Progress of the whole order (0-100).
        /// </summary>
        public int OverallProgress
        {
            get { return _overallProgress; }
            set
            {
                _overallProgress = value;
                OnPropertyChanged("OverallProgress");
            }
        }

        /// <summary>
        /// Whether the Cancel button is enabled; cleared while the cancel confirmation is shown.
        /// </summary>
        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            set
            {
                _isCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }
        #endregion

        #region Relay Commands
        /// <summary>
        /// Asks whether to cancel the download (the flyout's Yes calls CancelDownload).
        /// </summary>
        public RelayCommand CancelRelayCommand
        {
            get
            {
                // Created once on first get; its can-execute delegate returns true every time.
                return _cancelRelayCommand ?? (_cancelRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // Cleared so the question cannot be opened twice while it is showing.
                        IsCancelEnabled = false;
                        // Tells the flyout which question Yes answers.
                        mainViewModel.MessageBoxVM.MessageStatus = "Cancel";
                        MessageProperties(App.LanguageInfo["txtDownload"], App.LanguageInfo["CancelDownloadConfirmation"], "", Constants.QuestionSymbol, "MessageBodyBgBlueColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                        mainViewModel.IsMessageFlyoutVisible = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("There was error while asking to cancel the download");
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("There was error while asking to cancel the download :", ex);
                        }
                    }
                }, () => true));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stops the download and returns to the Options screen.
        /// </summary>
        /// <param name="mainVM">the main view model</param>
        public void CancelDownload(MainViewModel mainVM)
        {
            try
            {
                // CancelAsync only sets CancellationPending; the running DownloadFile sees it
                // after its next chunk read and stops.
                if (downloadWorker.IsBusy)
                {
                    downloadWorker.CancelAsync();
                }
                Logger.Log("Download canceled");
                // The screen changes at once without waiting for the worker, and
                // RunWorkerCompleted then returns early because cancellation is pending.
                mainVM.ContentControlView = new Options();
                mainVM.ContentControlView.DataContext = new OptionsViewModel(mainVM);
            }
            catch (Exception ex)
            {
                Logger.Log("There was error while canceling the download");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was error while canceling the download :", ex);
                }
            }
        }

        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<File> fileList = objDdm.DownloadResponse.Recovery.FileList;
            // File sizes are multiplied by Constants.KB so that overall percentages can be
            // compared with the byte counts read in DownloadFile. With an empty list, fileList[0]
            // below throws, and the catch reports it as an internet failure.
            double totalBytes = fileList.Sum(x => x.Size * Constants.KB);
            // Only grows after a file is verified or found already present, so DownloadFile adds
            // its own bytes on top of it for the overall percentage.
            double doneBytes = 0;
            try
            {
                Logger.Log("Download started: order " + Constants.OrderNo);
                // The start report names the first file of the order.
                WebServices.PostStart("1", "Download Started", "0", fileList[0].Source, Constants.FinalSourceSpeed, Constants.DownloadProgressRequestStart, fileList[0].Name, "");
                foreach (File file in fileList)
                {
                    string path = Path.Combine(Constants.DownloadLocation, file.Name);
                    // Bytes go to the temp name first, so a final-named file only exists after its
                    // MD5 matched, and the Exists check treats it as done.
                    string tmppath = path + Constants.tmpfileext;
                    if (!System.IO.File.Exists(path))
                    {
                        // Checked before each file that still needs downloading. It returns
                        // without e.Cancel, so RunWorkerCompleted shows the internet flyout.
                        if (!MainViewModel.IsInternetAvailable())
                        {
                            failure = Constants.InternetFailure;
                            return;
                        }
                        // DownloadFile returns false only on cancellation. e.Cancel makes
                        // e.Cancelled true, so RunWorkerCompleted shows nothing.
                        if (!DownloadFile(worker, file, tmppath, doneBytes, totalBytes))
                        {
                            e.Cancel = true;
                            return;
                        }
                        // The hex digests are compared case-insensitively. On a mismatch the temp
                        // file is deleted, so a later attempt downloads from byte zero instead of
                        // resuming bad data.
                        if (!string.Equals(md5Cyrpto.GetFileMD5Hash(tmppath), file.ISOLevelMD5, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Log(string.Format("Recovery file {0} is Invalid", file.Name));
                            System.IO.File.Delete(tmppath);
                            failedFileName = file.Name;
                            failure = "invalid";
                            return;
                        }
                        System.IO.File.Move(tmppath, path);
                        Logger.Log("Download completed: " + file.Name);
                        doneBytes += file.Size * Constants.KB;
                        // Percent of the whole order. Example: with totalBytes 4000 and doneBytes
                        // 1000 after this file, it posts "25".
                        WebServices.PostStart("4", "Download Completed", ((int)(doneBytes * 100 / totalBytes)).ToString(), file.Source, Constants.FinalSourceSpeed, Constants.DownloadProgressRequestDownloadComplete, file.Name, "");
                    }
                    else
                    {
                        // Files already present still count, so later percentages stay relative to
                        // the whole order.
                        doneBytes += file.Size * Constants.KB;
                    }
                    // Remembers the last file handled for the order-complete report after the
                    // loop.
                    Constants.FinalSource = file.Source;
                    Constants.FinalSourceName = file.Name;
                }
                WebServices.PostStart("5", "Order Completed", "100", Constants.FinalSource, Constants.FinalSourceSpeed, Constants.DownloadProgressRequestOrderComplete, Constants.FinalSourceName, "");
                Logger.Log("Download completed: order " + Constants.OrderNo);
            }
            catch (Exception ex)
            {
                // Any exception, including HTTP or file errors, is shown to the user as an
                // internet failure.
                failure = Constants.InternetFailure;
                Logger.Log("There was error while downloading the recovery files");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was error while downloading the recovery files :", ex);
                }
            }
        }

        /// <summary>
        /// Downloads one file into its temp file, going on from the temp file's length with a Range request.
        /// </summary>
        /// <returns>false when the download was canceled</returns>
        private bool DownloadFile(BackgroundWorker worker, File file, string tmppath, double doneBytes, double totalBytes)
        {
            // A temp file left by an earlier interrupted run gives the byte offset to resume from.
            long existLen = 0;
            if (System.IO.File.Exists(tmppath))
            {
                existLen = new FileInfo(tmppath).Length;
            }
            // The session id is appended to the file's source URL as an SSID parameter.
            Uri destinationurl = new Uri(file.Source + "&SSID=" + objDdm.EntitlementResponse.sessionId);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(destinationurl);
            // Requests bytes from existLen to the end; with existLen 0 that is the whole file.
            httpWebRequest.AddRange(existLen);
            Logger.Log("Download started: " + file.Name + " from byte " + existLen);
            try
            {
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                using (FileStream saveFileStream = new FileStream(tmppath, httpWebResponse.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    // The stream appends only when the server answered 206 Partial Content. Any
                    // other success truncates the temp file and starts over, so startLen is
                    // existLen or 0.
                    long startLen = saveFileStream.Length;
                    // ContentLength is the bytes left to send. Example: 300 bytes already on disk
                    // and ContentLength 700 give fileLength 1000.
                    long fileLength = startLen + httpWebResponse.ContentLength;
                    long totalDownloaded = startLen;
                    // Speed is timed from this request only, using the bytes it delivered.
                    DateTime before = DateTime.Now;
                    byte[] buffer = new byte[1024 * 1000];
                    int read;
                    while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked after each read and before the write, so the chunk just read is
                        // dropped. Earlier chunks stay in the temp file for a later resume.
                        if (worker.CancellationPending)
                        {
                            httpWebRequest.Abort();
                            return false;
                        }
                        saveFileStream.Write(buffer, 0, read);
                        totalDownloaded += read;
                        // The guard avoids dividing by zero on the first very fast chunk.
                        double seconds = (DateTime.Now - before).TotalSeconds;
                        if (seconds > 0)
                        {
                            // Kilobytes per second of this request. Example: 2,048,000 new bytes
                            // in 2 seconds give "1000".
                            Constants.FinalSourceSpeed = ((long)((totalDownloaded - startLen) / 1024.0 / seconds)).ToString();
                        }
                        // Overall percent counts bytes already on disk. File percent example:
                        // totalDownloaded 500 of fileLength 1000 gives 50.
                        worker.ReportProgress((int)((doneBytes + totalDownloaded) * 100 / totalBytes),
                                              new KeyValuePair<string, int>(file.Name, (int)(totalDownloaded * 100 / fileLength)));
                    }
                }
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // the temp file already holds the whole file
                Logger.Log("Download already complete: " + file.Name);
            }
            // Also returns false when cancellation arrived after the last chunk was read.
            return !worker.CancellationPending;
        }

        private void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // DownloadFile always reports a KeyValuePair of file name and file percent as the user
            // state.
            KeyValuePair<string, int> fileState = (KeyValuePair<string, int>)e.UserState;
            CurrentFileName = fileState.Key;
            FileProgress = fileState.Value;
            // ProgressPercentage carries the overall percent passed to ReportProgress.
            OverallProgress = e.ProgressPercentage;
        }

        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // e.Cancelled covers DoWork setting e.Cancel. CancellationPending covers a cancel
                // that came while DoWork was ending another way. In both cases CancelDownload has
                // already changed the screen.
                if (e.Cancelled || downloadWorker.CancellationPending)
                {
                    return;
                }
                // String equality decides which flyout to show; null failure means every file is
                // in place.
                if (failure == Constants.InternetFailure)
                {
                    mainViewModel.MessageBoxVM.MessageStatus = Constants.InternetFailure;
                    MessageProperties(App.LanguageInfo["InternetFailureHeader"], App.LanguageInfo["InternetFailure"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                    mainViewModel.IsMessageFlyoutVisible = true;
                    Logger.Log(Constants.InternetFailure);
                }
                else if (failure == "invalid")
                {
                    mainViewModel.MessageBoxVM.MessageStatus = "invalid";
                    // Only OK is shown; the exit button is hidden and its text empty.
                    MessageProperties(App.LanguageInfo["ValidationFailed"], string.Format(App.LanguageInfo["RecoveryFileValidationFailed"], failedFileName), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                    mainViewModel.IsMessageFlyoutVisible = true;
                    Logger.Log("Recovery file validation failed");
                }
                else
                {
                    // Forced to 100 because nothing is reported when every file was already
                    // present.
                    FileProgress = 100;
                    OverallProgress = 100;
                    // Set before BurnUSBViewModel is constructed.
                    Constants.IsDMT = true;
                    mainViewModel.ContentControlView = new BurnUSB();
                    mainViewModel.objBurnUSBVM = new BurnUSBViewModel(mainViewModel, MainViewModel.GlobalDDMObject);
                    mainViewModel.objBurnUSBVM.StateChanged += DoStateChanged;
                    mainViewModel.ContentControlView.DataContext = mainViewModel.objBurnUSBVM;
                    MenuItems objMenuItems = new MenuItems();
                    // Shows the menu state for the USB-selection tab.
                    objMenuItems.ShowHide(mainViewModel, Constants.SelectUSBTab);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("There was error after downloading the recovery files");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was error after downloading the recovery files :", ex);
                }
            }
        }

        /// <summary>
        /// Handler of the BurnUSB view model's StateChanged; subscribing to it starts the USB detection.
        /// </summary>
        private void DoStateChanged(UsbStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the shared message box view model; callers then make the flyout visible
        /// themselves.
        /// </summary>
        private void MessageProperties(string heading, string message, string note, string symbol, string color, bool yesVisible, bool exitVisible, string yes, string exit)
        {
            // Cleared each time a message is prepared, before the flyout opens.
            mainViewModel.IsGridTabStop = false;
            if (mainViewModel.MessageBoxVM != null)
            {
                mainViewModel.MessageBoxVM.AlertHeading = heading;
                mainViewModel.MessageBoxVM.AlertNote = note;
                mainViewModel.MessageBoxVM.AlertMessage = message;
                mainViewModel.MessageBoxVM.AlertSymbol = symbol;
                // color is a resource key, looked up in the main view model's resource dictionary
                // and cast to a Brush.
                mainViewModel.MessageBoxVM.BackgroundColor = (Brush)mainViewModel.resourceDictionary[color];
                mainViewModel.MessageBoxVM.IsYesVisible = yesVisible;
                mainViewModel.MessageBoxVM.YesText = yes;
                mainViewModel.MessageBoxVM.IsHyperlinkVisible = false;
                mainViewModel.MessageBoxVM.IsExitVisible = exitVisible;
                mainViewModel.MessageBoxVM.ExitText = exit;
            }
        }
        #endregion
    }
}
