/*
 * Runs USB recovery key creation as a chain of runs on one BackgroundWorker. BurnUSB starts the
 * chain with "ValidatingSize". CreateWorker_DoWork runs the one stage named by the argument.
 * CreateWorker_RunWorkerCompleted reads the completion flags and either restarts the same worker
 * with the next stage name or shows the final result. After ISO validation the chain stops and
 * asks the user before partitioning. The StateChanged event keeps one DriverWindow alive while it
 * has subscribers, and DoStateChanged updates the drive data before forwarding each plug or
 * unplug.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using File = System.IO.File;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, System.IDisposable
    {
        #region Events

        /// <summary>
        /// Runs on the worker thread. e.Argument carries the stage name, which is kept in
        /// executionState for the progress text. Exactly one branch of the first if/else chain runs
        /// per call. RunWorkerCompleted then reads the completion flags to pick the next stage.
        /// </summary>
        void CreateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This worker is checked for CancellationPending here and is passed into each stage
            // method along with e.
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Cleared at the start of every stage, whichever stage the argument names.
                IsUSBUnPlugged = false;
                executionState = Convert.ToString(e.Argument);

                // Sets isSizeValid from the partition list and the selected key's size. While it
                // stays false, RunWorkerCompleted starts ValidatingSize again.
                if (executionState == "ValidatingSize")
                {
                    //// Action to check the size of the USB
                    isSizeValid = ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e);
                }
                else if (executionState == "ValidatingISO")
                {
                    //// Action to Check ISO file present in the specified path and file and partition name and size are not null.
                    mainVM.IsLoaderVisible = "Visible";
                    // With an older metadata file the ISO images are checked. With a new metadata
                    // file that check is skipped and isISOValid is set to true directly, so the
                    // completed handler goes straight to the partition prompt.
                    if (!IsNewMetaFile)
                    {
                        isISOValid = ValidateISOImages(objDDM.Recovery, e);
                    }
                    else
                    {
                        MessageStatus = Constants.CreatePartitions;
                        isISOValid = true;
                    }
                }
                else if (executionState == "Partitioning")
                {
                    //// Action to create USB partition
                    if (Constants.IsDMT && !File.Exists(FilePath + Constants.progressfileext))
                    {
                        // In IsDMT mode the source file gets the progress extension before
                        // partitioning, unless a file with that name already exists. FilePath is
                        // updated so that RenameTempFile can move it back when the key is created
                        // successfully.
                        File.Move(FilePath, FilePath + Constants.progressfileext);
                        FilePath = FilePath + Constants.progressfileext;
                    }
                    // Every stage resets the progress bar, so ProgressStatus reads, for example,
                    // "Partitioning..." with 0%.
                    ISProgressVisible = true;
                    ProgressPercentage = 0;
                    ProgressStatus = executionState + "...";
                    ProcessText = App.LanguageInfo["txtPartitioning"];
                    // The worker and e are passed in so PartitionUSB can use the same worker and
                    // event arguments as this handler.
                    PartitionUSB(worker, e);
                }
                else if (executionState == Constants.ExecutionStateFormating)
                {
                    //// Action to format USB partition
                    ISProgressVisible = true;
                    ProgressPercentage = 0;
                    ProgressStatus = executionState + "...";
                    ProcessText = App.LanguageInfo["txtFormating"];
                    Logger.Log("Formating Started");
                    FormatUSB(worker, e);
                    // Cancellation is checked after FormatUSB returns. Setting e.Cancel makes
                    // RunWorkerCompleted return early, which ends the chain before copying.
                    if (worker.CancellationPending)
                    {
                        Thread.Sleep(1000);
                        e.Cancel = true;
                        ResetStatusProperties();
                    }
                }
                else if (executionState == "Copying")
                {
                    //// Action to copy files to USB partition.
                    ISProgressVisible = true;
                    ProgressPercentage = 0;
                    ProgressStatus = executionState + "...";
                    ProcessText = App.LanguageInfo["txtCopying"];
                    // Cancellation is checked before copying starts. If e.Cancel is set, the
                    // completed handler chains no further stage.
                    if (worker.CancellationPending)
                    {
                        Thread.Sleep(1000);
                        e.Cancel = true;
                        ResetStatusProperties();
                    }
                    CopyFiles(worker, e);
                }

                // This check is kept apart from the chain above. The validation stage runs only
                // when IsNewMetaFile is set and the argument equals
                // Constants.ExecutionStateValidatingUSBKey.
                if (IsNewMetaFile)
                {
                    if (executionState == Constants.ExecutionStateValidatingUSBKey)
                    {
                        ISProgressVisible = true;
                        ProgressPercentage = 0;
                        ProgressStatus = executionState + "...";
                        ProcessText = App.LanguageInfo["txtValidatingUSBKey"];
                        Logger.Log("Validation Started");
                        if (worker.CancellationPending)
                        {
                            Thread.Sleep(1000);
                            e.Cancel = true;
                            ResetStatusProperties();
                        }
                        // After this stage, the completed handler looks in DistinctLSTList for
                        // entries marked "Invalid".
                        ValidateUSBKeyorMETAFileForMD5orCRC(worker, e);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // The full exception is logged only when IsExtensiveLog is set. The short line
                // below is always logged.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unauthorized Access Exception occured", ex);
                }
                Logger.Log("Unauthorized Access Exception occured");
                // Setting e.Cancel makes RunWorkerCompleted see Cancelled and return, so no next
                // stage is started.
                if (e != null)
                {
                    e.Cancel = true;
                }
                worker.CancelAsync();
                MessageStatus = Constants.CopyFailed;
                // DoWork runs off the UI thread, so the failure message is queued on the
                // application dispatcher. ShowStageFailedMessage re-enables the Create button and
                // resets the status.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ShowStageFailedMessage(ex)));
            }
            catch (Exception ex)
            {
                // Any other exception is handled the same way as the access error above, with a
                // different log text.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Generic Error occured", ex);
                }
                Logger.Log("Generic Error occured");
                if (e != null)
                {
                    e.Cancel = true;
                }
                worker.CancelAsync();
                MessageStatus = Constants.CopyFailed;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ShowStageFailedMessage(ex)));
            }
        }

        /// <summary>
        /// Raised for the worker's ReportProgress calls. For example, a report of 42 sets
        /// ProgressPercentage to 42 and StrProgress to "42%".
        /// </summary>
        void CreateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressPercentage = e.ProgressPercentage;
            StrProgress = ProgressPercentage + "%";

        }

        /// <summary>
        /// Method to handle the event on Background worker complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CreateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception escaping DoWork only shows the message flyout with its current
            // properties. No further stage is started.
            if (e.Error != null)
            {
                mainVM.IsMessageFlyoutVisible = true;
                return;
            }
            // A cancelled run ends the chain. Any failure message was already queued by DoWork.
            if (e.Cancelled)
            {
                return;
            }
            // The first flag that is not yet true picks the next step. For example, with
            // isSizeValid true and isISOValid false, "ValidatingISO" runs next. RunWorkerAsync may
            // be called here because the worker is no longer busy once RunWorkerCompleted is
            // raised.
            try
            {
                ProgressPercentage = 0;
                StrProgress = "0%";
                // A failed size check starts ValidatingSize again on the same worker.
                if (!isSizeValid)
                {
                    ISByteProgressVisible = false;
                    createUSBWorker.RunWorkerAsync("ValidatingSize");
                }
                else if (isSizeValid && !isISOValid)
                {
                    ISByteProgressVisible = false;
                    createUSBWorker.RunWorkerAsync("ValidatingISO");
                }
                else if (isISOValid && !isPartitioningCompleted)
                {
                    ISByteProgressVisible = false;
                    // Partitioning is not chained automatically. This shows a Yes/No prompt,
                    // enables the Create button, hides the loader and tags the message box request
                    // with the page "BurnUSB".
                    MessageProperties(App.LanguageInfo["ValidUSBHeading"], App.LanguageInfo["CreatePartitions"], App.LanguageInfo["Note"], Constants.ExclamatorySymbol, "WarningMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                    IsCreateUSBEnable = true;
                    mainVM.IsLoaderVisible = "Hidden";
                    mainVM.MessageBoxVM.RequestPage = "BurnUSB";
                    mainVM.IsMessageFlyoutVisible = true;
                }
                else if (isPartitioningCompleted && !IsFormattingCompleted)
                {
                    ISByteProgressVisible = false;
                    // Each transition reports the finished stage to SendProgresstoDDS and then
                    // starts the next stage.
                    SendProgresstoDDS(Constants.USBpartitioning, "", "Partitioning Completed");
                    createUSBWorker.RunWorkerAsync(Constants.ExecutionStateFormating);
                }
                else if (IsFormattingCompleted && !IsBurningCompleted && isSizeValid)
                {
                    // Byte progress is shown only during the copying stage. Every other branch
                    // hides it.
                    ISByteProgressVisible = true;
                    SendProgresstoDDS(Constants.USBformatting, "", "Formatting Completed");
                    SendProgresstoDDS(Constants.Copyfile, "", "Copying Started");
                    createUSBWorker.RunWorkerAsync("Copying");
                }
                else if (IsNewMetaFile)
                {
                    // Only with a new metadata file does a finished copy lead to the key
                    // validation stage. Older metadata ends after copying.
                    ISByteProgressVisible = false;
                    if (IsFormattingCompleted && IsBurningCompleted && isSizeValid && !IsUSBValidationCompleted)
                    {
                        SendProgresstoDDS(Constants.Copyfile, "", "Copying Completed");
                        SendProgresstoDDS(Constants.Copyfile, "", "Validation Started");
                        createUSBWorker.RunWorkerAsync(Constants.ExecutionStateValidatingUSBKey);
                    }
                }
                // These per-stage counters are cleared after every completed run, whichever branch
                // above was taken.
                ProgressPercentage = 0;
                ISProgressVisible = false;
                loopCounter = 0;
                percentPerFile = 0;
                // Older metadata reports its final result once IsBurningCompleted is set.
                // isShowHideUSBWindow decides between the success message and the copy-failed
                // message.
                if (!IsNewMetaFile)
                {
                    if (IsBurningCompleted)
                    {
                        ISByteProgressVisible = false;
                        if (isShowHideUSBWindow)
                        {
                            MessageStatus = Constants.SuccessfullyCreated;
                            // The success message asks whether to delete the ISO and shows Yes and
                            // No buttons.
                            MessageProperties(App.LanguageInfo["SuccessfullyCreated"], "", App.LanguageInfo["DeleteISOConfirmation"], Constants.CheckSymbol, "SuccessMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                            Logger.Log("USB Key created successfully");
                            mainVM.IsMessageFlyoutVisible = true;
                        }
                        else
                        {
                            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                            SendProgresstoDDS(Constants.Copyfile, Constants.CopyFailed, Constants.CopyFailed);
                            Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
                            MessageStatus = Constants.CopyFailed;
                            mainVM.IsMessageFlyoutVisible = true;
                        }
                    }
                }
                else
                {
                    ISByteProgressVisible = false;
                    // New metadata with per-file entries. IsUCTProcessCompleted is set in both
                    // inner branches, so this final result is produced only once.
                    if (DistinctLSTList.Count > 0 && !IsUCTProcessCompleted)
                    {
                        if (IsUSBValidationCompleted)
                        {
                            IsUCTProcessCompleted = true;
                            // Keeps the entries whose IsFileLevelMD5Valid equals "Invalid"
                            // exactly, using an ordinal, case-sensitive match. ErrorFileList also
                            // feeds the list of failed files shown under MessageStatus.
                            ErrorFileList = new ObservableCollection<LST>((DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid").ToList()));
                            if (ErrorFileList.Count > 0)
                            {
                                // The log file name is appended to this folder by plain
                                // concatenation, not Path.Combine, so any separator must come from
                                // Constants.InvalidMD5CRCLogFile.
                                string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso\\Recovery");
                                createLog = true;
                                StringBuilder sb = new StringBuilder();

                                // Builds one block: a rule line, one line per invalid file as
                                // "time - name - FileLevelMD5", then a rule line. Two invalid
                                // files give four lines. AppendAllText creates the file if it is
                                // missing.
                                sb.AppendLine("================================================================");
                                foreach (LST lst in ErrorFileList)
                                {
                                    sb.AppendLine(DateTime.Now.ToString() + " - " + lst.Name + " - " + lst.FileLevelMD5);
                                }
                                sb.AppendLine("================================================================");

                                File.AppendAllText(logFolderPath + Constants.InvalidMD5CRCLogFile, sb.ToString());
                                // The text is captured before the builder is cleared, because the
                                // queued lambda runs later and needs it.
                                string invalidFileLog = sb.ToString();
                                sb.Length = 0;
                                // The failure message is queued on the dispatcher.
                                // SendProgresstoDDS receives the whole invalid-file block in its
                                // second argument.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["MD5orCRCValidationFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                                    SendProgresstoDDS(Constants.Copyfile, "Recovery files validation failed. ->" + invalidFileLog, "Recovery files validation failed. ");
                                    Logger.Log("Recovery files validation failed. ");
                                    MessageStatus = "USB validation failed.\nList of files that failed MD5 check are displayed below:";
                                    mainVM.IsMessageFlyoutVisible = true;
                                }));
                            }
                            else
                            {
                                // No invalid files: isShowHideUSBWindow decides between success
                                // and copy failure. On success the progress-extension file is
                                // renamed back and, in IsDMT mode, an "Order Completed" status of
                                // 100 is posted through WebServices.PostStart.
                                if (isShowHideUSBWindow)
                                {
                                    SendProgresstoDDS(Constants.USBcreationfinished, "", "Validation Completed");
                                    RenameTempFile(FilePath);
                                    MessageStatus = Constants.SuccessfullyCreated;
                                    MessageProperties(App.LanguageInfo["SuccessfullyCreated"], "", App.LanguageInfo["DeleteZipConfirmation"], Constants.CheckSymbol, "SuccessMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                                    Logger.Log("USB Key created successfully");
                                    mainVM.IsMessageFlyoutVisible = true;
                                    if (Constants.IsDMT)
                                    {
                                        WebServices.PostStart("5", "Order Completed", "100", Constants.FinalSource, Constants.FinalSourceSpeed, "DownloadProgressRequestDownloadComplete.xml", Constants.FinalSourceName, "");
                                    }
                                }
                                else
                                {
                                    MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                                    Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
                                    SendProgresstoDDS(Constants.Copyfile, Constants.CopyFailed, Constants.CopyFailed);
                                    MessageStatus = Constants.CopyFailed;
                                    mainVM.IsMessageFlyoutVisible = true;
                                }
                            }
                        }
                        else
                        {
                            // Reached when validation was not marked completed. Both flags are set
                            // here, and a failure message is shown only if invalid entries exist.
                            // With none, this run shows no final message.
                            IsUCTProcessCompleted = true;
                            IsUSBValidationCompleted = true;
                            ErrorFileList = new ObservableCollection<LST>((DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid").ToList()));
                            if (ErrorFileList.Count > 0)
                            {
                                string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso\\Recovery");
                                createLog = true;
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine("================================================================");
                                foreach (LST lst in ErrorFileList)
                                {
                                    sb.AppendLine(DateTime.Now.ToString() + " - " + lst.Name + " - " + lst.FileLevelMD5);
                                }
                                sb.AppendLine("================================================================");
                                // Same log block and location as the branch above.
                                File.AppendAllText(logFolderPath + Constants.InvalidMD5CRCLogFile, sb.ToString());
                                string invalidFileLog = sb.ToString();
                                sb.Length = 0;
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["MD5orCRCValidationFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                                    SendProgresstoDDS(Constants.Copyfile, "Recovery files validation failed.  -> " + invalidFileLog, "Recovery files validation failed. ");
                                    Logger.Log("Recovery files validation failed. ");
                                    MessageStatus = "USB validation failed.\nList of files that failed MD5 check are displayed below:";
                                    mainVM.IsMessageFlyoutVisible = true;
                                }));
                            }
                        }
                    }
                    else if (DistinctLSTList.Count == 0 && IsUSBValidationCompleted && !IsUCTProcessCompleted)
                    {
                        // No per-file entries and validation finished: the result depends only on
                        // isShowHideUSBWindow, with the same success and failure handling as the
                        // branch above.
                        IsUCTProcessCompleted = true;
                        if (isShowHideUSBWindow)
                        {
                            RenameTempFile(FilePath);
                            MessageStatus = Constants.SuccessfullyCreated;
                            MessageProperties(App.LanguageInfo["SuccessfullyCreated"], "", App.LanguageInfo["DeleteZipConfirmation"], Constants.CheckSymbol, "SuccessMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                            SendProgresstoDDS(Constants.USBcreationfinished, "", "Validation Completed");
                            Logger.Log("USB Key created successfully");
                            mainVM.IsMessageFlyoutVisible = true;
                            if (Constants.IsDMT)
                            {
                                WebServices.PostStart("5", "Order Completed", "100", Constants.FinalSource, Constants.FinalSourceSpeed, "DownloadProgressRequestDownloadComplete.xml", Constants.FinalSourceName, "");
                            }
                        }
                        else
                        {
                            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                            Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
                            SendProgresstoDDS(Constants.Copyfile, Constants.CopyFailed, Constants.CopyFailed);
                            MessageStatus = Constants.CopyFailed;
                            mainVM.IsMessageFlyoutVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while chaining or showing the result ends in the copy-failed
                // message. The stack trace and message go to SendProgresstoDDS.
                ISByteProgressVisible = false;
                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
                SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, ex.Message);
                MessageStatus = Constants.CopyFailed;
                mainVM.IsMessageFlyoutVisible = true;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Exception occured while copying files", ex);
                }
                Logger.Log("Exception occured while copying files");
            }

        }

        /// <summary>
        /// Event that is raised when USB device is plugged/unplugged
        /// </summary>
        public event UsbStateChangedEventHandler StateChanged
        {
            // The first subscriber creates the DriverWindow and routes its StateChanged to
            // DoStateChanged. Later subscribers share that window and are only added to handler.
            add
            {
                if (window == null)
                {
                    window = new DriverWindow();
                    window.StateChanged += DoStateChanged;
                }
                handler += value;
            }
            remove
            {
                // When the last subscriber leaves, handler becomes null. The window is then
                // unhooked, disposed and cleared, so the next add creates a new one.
                handler -= value;
                if (handler == null)
                {
                    window.StateChanged -= DoStateChanged;
                    window.Dispose();
                    window = null;
                }
            }
        }

        /// <summary>
        /// It handles the event when USB device is plugged/unplugged and invokes handler
        /// </summary>
        /// <param name="e">Parameter of type UsbStateChangedEventArgs</param>
        private void DoStateChanged(UsbStateChangedEventArgs e)
        {
            try
            {
                // With no subscribers the notification is dropped, and the drive data is not
                // updated either.
                if (handler != null)
                {
                    if (e.State == UsbStateChange.Arrived)
                    {
                        // GetDiskInformation runs through the delegate's BeginInvoke. The
                        // immediate EndInvoke waits for it to finish and rethrows any exception it
                        // raised, which the catch below logs.
                        GetDiskInformationDelegate del = GetDiskInformation;
                        var asyncResult = del.BeginInvoke(e.Disk, null, null);
                        del.EndInvoke(asyncResult);
                    }
                    else if (e.State == UsbStateChange.Removed)
                    {
                        // The drive is removed by its letter before the subscribers run.
                        RemoveDrive(e.Disk.DriveLetter);
                    }
                    // Subscribers are notified for every state, including states other than
                    // Arrived and Removed.
                    handler(e);
                }
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Statechanged event exception ", ex);
                }
                Logger.Log("Statechanged event exception ");
            }
        }

        #endregion

        #region private_methods
        private void BurnUSB()
        {
            // The backing field is set even when the worker is busy. In that case nothing else
            // happens, so a second click during a run starts nothing.
            _progressStatus = "Error";
            if (!createUSBWorker.IsBusy)
            {
                mainVM.IsLoaderVisible = "Visible";
                IsCreateUSBEnable = false;
                // Every run starts at the size check, and RunWorkerCompleted advances from there.
                createUSBWorker.RunWorkerAsync("ValidatingSize");
            }
        }

        /// <summary>
        /// Reads the embedded resource into a buffer and writes 512 bytes at offset 0 of the
        /// selected drive. A nonzero result from WriteToDisk is logged and returned. An exception
        /// is logged and the method returns 0.
        /// </summary>
        private int CleanMBR()
        {
            try
            {
                byte[] zeroSectorBuffer = null;
                Assembly asm = Assembly.GetExecutingAssembly();

                using (Stream stream = asm.GetManifestResourceStream("USBRecoveryCreator.lib.zerosector.ucm"))
                {
                    if (stream == null)
                    {
                        // A missing resource throws here, and the catch below logs it, so the
                        // method returns 0 without writing anything.
                        throw new Exception("USBRecoveryCreator.lib.zerosector.ucm is not found in Embedded Resources.");
                    }
                    // The buffer size is taken from the resource's own length.
                    zeroSectorBuffer = new byte[stream.Length];
                    stream.Read(zeroSectorBuffer, 0, (int)stream.Length);
                }
                int ret = USBComponentManager.WriteToDisk(zeroSectorBuffer, 0, 512, SelectedUSB.DriveID);
                if (ret != 0)
                {
                    Logger.Log("Unable to clean MBR of USB Key");
                    return ret;
                }
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to clean MBR of USB Key", ex);
                }
                Logger.Log("Unable to clean MBR of USB Key");
            }
            return 0;
        }

        private void RenameTempFile(string filename)
        {
            // Acts only when the file exists and its last extension matches
            // Constants.progressfileext, ignoring case. Path.GetExtension includes the dot, so the
            // constant matches only if it starts with one.
            if ((File.Exists(filename)) && (string.Compare(Path.GetExtension(filename).ToLower(), Constants.progressfileext, System.StringComparison.OrdinalIgnoreCase) == 0))
            {
                // Only the last extension is removed. For example, image.zip plus the progress
                // extension becomes image.zip inside Constants.DownloadLocation.
                string path = Path.Combine(Constants.DownloadLocation, Path.GetFileNameWithoutExtension(filename));

                if (File.Exists(path))
                {
                    // File.Move throws if the target already exists, so any existing file at the
                    // target is deleted first.
                    File.Delete(path);
                    File.Move(filename, path);
                }
                else
                {
                    File.Move(filename, path);
                }
            }
        }

        /// <summary>
        /// Static, so it uses no instance state. Each timer elapse triggers one utilization
        /// tracking call.
        /// </summary>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            UtilizationStatus.Track_CPU_Network_Utilization();
        }

        /// <summary>
        /// Shows the copy-failed message for an exception that ended a stage of the key creation, and resets the run.
        /// </summary>
        private void ShowStageFailedMessage(Exception ex)
        {
            // Shows OK and No buttons, sends the exception's stack trace and message to
            // SendProgresstoDDS, re-enables the Create button and hides the loader.
            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
            SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, ex.Message);
            IsCreateUSBEnable = true;
            mainVM.IsLoaderVisible = "Hidden";
            mainVM.IsMessageFlyoutVisible = true;
            ResetStatusProperties();
        }

        /// <summary>
        /// Reports a partition size that does not meet the requirements to SendProgresstoDDS under
        /// USBkeysizeOrbrand. It then re-enables the Create button and resets the status, so the
        /// user can start again.
        /// </summary>
        private void ShowInsufficientPartitionStorageMessage()
        {
            MessageProperties(App.LanguageInfo["InvalidUSBHeading"], App.LanguageInfo["InsufficientPartitionStorage"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
            SendProgresstoDDS(Constants.USBkeysizeOrbrand, "The specified partition size does not match the requirements.", "USB key size or brand");
            Logger.Log("The specified partition size does not match the requirements.");
            IsCreateUSBEnable = true;
            mainVM.IsLoaderVisible = "Hidden";
            mainVM.IsMessageFlyoutVisible = true;
            ResetStatusProperties();
        }

        private void ShowInsufficientUSBStorageMessage()
        {
            // partitionSizeTotal is placed into both the localized text and the log text with "
            // GB" added. For example, 16 gives "16 GB".
            MessageProperties(App.LanguageInfo["InvalidUSBHeading"], string.Format(App.LanguageInfo["InsufficientUSBStorage"], partitionSizeTotal.ToString() + " GB"), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
            SendProgresstoDDS(Constants.USBkeysizeOrbrand, string.Format(Constants.InsufficientUSBStorage, partitionSizeTotal.ToString() + " GB"), "USB key size or brand");
            Logger.Log(string.Format(Constants.InsufficientUSBStorage, partitionSizeTotal.ToString() + " GB"));
            IsCreateUSBEnable = true;
            mainVM.IsLoaderVisible = "Hidden";
            mainVM.IsMessageFlyoutVisible = true;
            ResetStatusProperties();
        }
        #endregion

        /// <summary>
        /// Lets DoStateChanged call GetDiskInformation through BeginInvoke and EndInvoke, which
        /// wait together for the result.
        /// </summary>
        private delegate void GetDiskInformationDelegate(USBDeviceInfo disk);
    }
}
