/*
 * Validates a recovery USB key against expected file lists and re-downloads single recovery files.
 * ValidateUSBKey needs an active partition on the key. It then has GetLSTList build
 * DistinctLSTList and DuplicateLSTList from the .lst files matching each ISO name, and USBDetails
 * checks the files on the key against them. USBDetails counts files with GetFileCount first,
 * because percentPerFile is derived from that count. ValidateUSBFiles then hashes every visible
 * file and marks entries Valid or Invalid, and failures go to the console and log and set
 * returnCode. MyDownloadFile resumes a download into a temporary file through an HTTP Range
 * request, validates and renames it, and on errors retries recursively, using objFile.Partition as
 * the retry counter. MessageProperties fills the shared message box view model that these paths
 * use for alerts.
 */
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using USBRecoveryCreator.Common;
using System.Security.Cryptography;

using Drawing = System.Drawing;
using System.Security.Principal;
using SevenZip;
using System.Media;
using System.Globalization;
using System.Resources;
using File = USBRecoveryCreator.Model.File;
namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        //For Console
        /// <summary>
        /// Sends the keys.
        /// </summary>
        private void SendEnterToConsole()
        {
            // Every running cmd process is examined, but only windows with the exact title checked
            // below receive the Enter key.
            Process[] cmdProcesses = Process.GetProcessesByName("cmd");

            foreach (Process p in cmdProcesses)
            {
                // The match is an exact, case-sensitive title comparison, so a prompt with any
                // other title is left alone.
                if (p.MainWindowTitle == "Administrator: Command Prompt")
                {
                    // make cmd.exe the foreground process
                    SetForegroundWindow(p.MainWindowHandle);

                    // send enter key to cmd    
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    // Flush processes pending messages so the Enter keystroke is delivered before
                    // shutdown is requested.
                    System.Windows.Forms.SendKeys.Flush();
                    // Shutdown is requested with exit code -1 inside the loop, right after the
                    // first matching window has received Enter.
                    System.Windows.Application.Current.Shutdown(-1);
                }
            }
        }
        #region Methods

        /// <summary>
        /// Messages the properties.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="message">The message.</param>
        /// <param name="note">The note.</param>
        /// <param name="symbol">The symbol.</param>
        /// <param name="color">The color.</param>
        /// <param name="yesVisible">if set to <c>true</c> [yes visible].</param>
        /// <param name="exitVisible">if set to <c>true</c> [exit visible].</param>
        /// <param name="yes">The yes.</param>
        /// <param name="exit">The exit.</param>
        public void MessageProperties(string heading, string message, string note, string symbol, string color, bool yesVisible, bool exitVisible, string yes, string exit)
        {
            try
            {
                // This is set before the null check, so the grid loses its tab stop even when no
                // message box view model exists.
                mainVM.IsGridTabStop = false;
                if (mainVM.MessageBoxVM != null)
                {
                    mainVM.MessageBoxVM.AlertHeading = heading;
                    mainVM.MessageBoxVM.AlertNote = note;
                    mainVM.MessageBoxVM.AlertMessage = message;
                    mainVM.MessageBoxVM.AlertSymbol = symbol;
                    // The color argument is a resource key, not a color value; the looked-up
                    // resource is cast to Brush, and a resource of another type throws an
                    // InvalidCastException that the catch below only logs.
                    mainVM.MessageBoxVM.BackgroundColor = (System.Windows.Media.Brush)resourceDictionary[color];
                    mainVM.MessageBoxVM.IsYesVisible = yesVisible;
                    mainVM.MessageBoxVM.YesText = yes;
                    //Added for hyperlink properties
                    if (MessageStatus == Constants.SuccessfullyCreated && color == "SuccessMessageBoxBackgroundColorBrush")
                    {
                        // Both conditions must hold: a success status shown with any other brush
                        // key keeps the hyperlink hidden.
                        mainVM.MessageBoxVM.IsHyperlinkVisible = true;
                    }
                    else
                    {
                        mainVM.MessageBoxVM.IsHyperlinkVisible = false;
                    }
                    mainVM.MessageBoxVM.IsExitVisible = exitVisible;
                    mainVM.MessageBoxVM.ExitText = exit;
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so a caller can be left with a message box
                // whose properties were only partly set.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException(exception.Message, exception);
                }
                Logger.Log(exception.Message);
            }
        }

        /// <summary>
        /// Resets the status properties.
        /// </summary>
        public void ResetStatusProperties()
        {
            // These flags and counters are cleared so that the next creation or validation run
            // starts with no state from the previous one.
            isSizeValid = false; isISOValid = false;
            isPartitioningCompleted = false;
            IsFormattingCompleted = false; IsBurningCompleted = false;
            IsUSBValidationCompleted = false; isShowHideUSBWindow = false;
            TimeElapsed = string.Empty;
            TimeRemaining = string.Empty;
            totalBytesRead = 0; maxBytes = 0;
            // The timer is stopped only when it is running, and the stopwatch is handled the same
            // way below.
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            if (stopWatch.IsRunning)
            {
                stopWatch.Stop();
            }

            timeSpanElapsed = TimeSpan.Zero;
            // Reset after Stop returns the elapsed time to zero, matching the cleared
            // timeSpanElapsed.
            stopWatch.Reset();
            IsUCTProcessCompleted = false;
            // New list objects replace the old ones, and the ErrorFileList setter raises a change
            // notification. DistinctLSTList is also left non-null here, which GetLSTList relies on
            // because it calls Clear on it.
            DistinctLSTList = new List<LST>();
            ErrorFileList = new ObservableCollection<LST>();
        }        

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (createUSBWorker != null)
            {
                // CancelAsync only requests cancellation. The field is nulled so that a repeated
                // Dispose skips the worker.
                createUSBWorker.CancelAsync();
                createUSBWorker = null;
            }
            if (worker != null)
            {
                worker.CancelAsync();
                worker = null;
            }
            // The window is disposed unconditionally, after both workers have been asked to
            // cancel.
            window.Dispose();
        }
                
        #endregion

        #region Public Methods

        /// <summary>
        /// Validates the USB key.
        /// </summary>
        public void ValidateUSBKey()
        {
            try
            {
                // A count of zero means no partition on the key is active, so validation stops
                // before any file is read.
                int activePartCount = USBComponentManager.IsAnyPartitionActive(SelectedUSB.DriveID);

                if (activePartCount == 0)
                {
                    isPartitioningCompleted = false;
                    MessageStatus = Constants.NoActivePartition;
                }
                else
                {
                    // When FilePath is empty nothing is validated and MessageStatus keeps its
                    // previous value.
                    if (!string.IsNullOrEmpty(FilePath))
                    {
                        FinalLSTList.Clear();
                        // GetLSTList returns the DistinctLSTList field itself. Wrapping it in a
                        // new ObservableCollection copies the items, so entries that USBDetails
                        // later adds to or moves into DistinctLSTList do not appear in
                        // FinalLSTList.
                        FinalLSTList = new ObservableCollection<LST>(GetLSTList(assemblyPath));
                        // An empty list, as left behind by a missing or unreadable LST file, skips
                        // verification entirely.
                        if (FinalLSTList.Count > 0)
                        {                                                      
                            USBDetails();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including the one GetLSTList rethrows, ends up here and sets the
                // corrupted-LST status.
                MessageStatus = "LST file associated with the usb key is corrupted.";
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception during creation of LST list", exception);
                }
                Logger.Log("There was an exception during creation of LST list");
            }
        }        

        /// <summary>
        /// Gets the LST lists.
        /// </summary>
        /// <returns>The list.</returns>
        public List<LST> GetLSTList(string lstFolderPath)
        {
            
            try
            {
                // Both shared lists are cleared first so that entries do not pile up across
                // repeated calls.
                DuplicateLSTList.Clear();
                DistinctLSTList.Clear();
                string path = Assembly.GetExecutingAssembly().Location;
                // The default search folder is the directory of the executing assembly, taken as
                // everything before the last backslash of its path.
                path = path.Substring(0, path.LastIndexOf('\\'));
                if (!string.IsNullOrEmpty(lstFolderPath))
                {
                    // A non-empty argument overrides the assembly folder as the place to look for
                    // .lst files.
                    path = lstFolderPath;
                }

                // Each ISO name must have its own .lst file. The loop stops at the first ISO that
                // has none.
                foreach (string iso in IsoFileNamesList)
                {
                    bool lstFound = false;
                    // The base name is the text before the first dot, so "recovery.part1.iso"
                    // becomes "recovery". The isoFileName field ends up holding the last ISO that
                    // was examined.
                    isoFileName = iso.Split('.').FirstOrDefault();
                    // The folder is scanned again for each ISO. If the folder does not exist,
                    // Directory.GetFiles throws, which is logged and rethrown below.
                    foreach (var file in Directory.GetFiles(path, "*.lst"))
                    {
                        string[] pathParts = file.Split('\\');
                        var lstFileName = pathParts.LastOrDefault();
                        string[] nameParts = lstFileName.Split('.');
                        // The LST base name is also cut at the first dot, so "recovery.v2.lst"
                        // matches "recovery.iso".
                        var lstBaseName = nameParts.FirstOrDefault();
                        // The comparison ignores case under the current culture.
                        if (string.Compare(iso.Split('.').FirstOrDefault(), lstBaseName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            lstFound = true;
                        }
                        // Once a match is found the file is parsed and the inner loop breaks
                        // either way, so only the first matching .lst file per ISO is read.
                        if (lstFound)
                        {
                            LSTlist = RecoveryParser.ParseLST(file);
                            if (LSTlist != null && LSTlist.Count > 0)
                            {
                                foreach (var item in LSTlist)
                                {
                                    // Names are compared without regard to case across all parsed
                                    // LST files, so the same name in two ISOs counts as a
                                    // duplicate.
                                    var itemExist = DistinctLSTList.Where(x => string.Compare(x.Name, item.Name, StringComparison.CurrentCultureIgnoreCase) == 0).FirstOrDefault();
                                    if (itemExist != null)
                                    {
                                        // A repeated name moves both entries to DuplicateLSTList.
                                        // For names A, A, A the result is: after the first,
                                        // distinct [A1]; after the second, distinct [] and
                                        // duplicate [A1, A2]; the third finds nothing in the
                                        // distinct list, so it lands in distinct as [A3].
                                        DistinctLSTList.Remove(itemExist);
                                        DuplicateLSTList.Add(itemExist);
                                        DuplicateLSTList.Add(item);
                                    }
                                    else
                                    {
                                        DistinctLSTList.Add(item);
                                    }
                                }
                                break;
                            }//if ends
                            else
                            {
                                // An empty or unreadable parse sets the corrupted status, but
                                // lstFound is already true. The outer loop therefore continues
                                // with the next ISO and keeps the entries collected so far.
                                MessageStatus = "LST file associated with the usb key is corrupted.";
                                break;
                            }
                        }//if ends            
                    }//for2 ends
                    if (!lstFound)
                    {
                        // A missing LST file for any ISO empties both lists, so the caller
                        // receives an empty list and skips verification.
                        DistinctLSTList.Clear();
                        DuplicateLSTList.Clear();
                        MessageStatus = "LST files does not exist in the location.";
                        break;
                    }
                }//for1 ends
            }//try ends
            catch (Exception exception)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Exception occured when generating LST file list", exception);
                }
                Logger.Log("Exception occured when generating LST file list");
                // The exception is rethrown after logging, so ValidateUSBKey's catch block sets
                // the corrupted-LST status.
                throw;
            }
            // The field itself is returned, not a copy.
            return DistinctLSTList;
        }        

        #endregion

        #region USBVerification

        /// <summary>
        /// Validates the USB files.
        /// </summary>
        /// <param name="root">The root.</param>
        private void ValidateUSBFiles(DirectoryInfo root)
        {
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;
            try
            {
                // Only the files directly in this directory are read here. Subdirectories are
                // handled by the recursion further down, after all files at this level.
                files = root.GetFiles("*.*");

                if (files != null)
                {
                    foreach (FileInfo fi in files)
                    {
                        VerifiedText = "Verifying ";
                        // VerifiedNumber counts every file, including skipped hidden and system
                        // files, while loopCounter below counts only the files actually hashed.
                        VerifiedNumber++;
                        try
                        {
                            // System files, hidden files and anything named "System Volume
                            // Information" are neither hashed nor counted toward progress.
                            if ((fi.Attributes & FileAttributes.System) != FileAttributes.System && (fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && fi.Name != "System Volume Information")
                            {
                                loopCounter++;
                                fileName = fi.FullName.ToUpper(CultureInfo.InvariantCulture);
                                // The path is upper-cased and its first two characters, the drive
                                // letter and colon, are dropped. For example, "E:\boot\bcd"
                                // becomes "\BOOT\BCD", which is the form the LST names are
                                // compared in.
                                fileName = fileName.Substring(2, fileName.Length - 2);
                                string md5value = md5Cyrpto.GetFileMD5Hash(fi.FullName);
                                // Both sides are upper-cased with the invariant culture, so the
                                // name lookup ignores case.
                                fileInfo = DistinctLSTList.Find(x => x.Name.ToUpper(CultureInfo.InvariantCulture) == fileName);
                                if (fileInfo != null)
                                {
                                    // The computed hash is lower-cased before the comparison, so a
                                    // match requires the LST entry to hold lowercase hexadecimal.
                                    if (md5value.ToLower() == fileInfo.FileLevelMD5)
                                    {
                                        fileInfo.IsFileLevelMD5Valid = "Valid";
                                    }
                                    else
                                    {
                                        fileInfo.IsFileLevelMD5Valid = "Invalid";
                                    }
                                }
                                else
                                {
                                    // For duplicated names the hash must match as well, because
                                    // one name has several expected hashes. Only the duplicate
                                    // entry whose hash matches is marked Valid.
                                    fileInfo = DuplicateLSTList.Find(x => x.Name.ToUpper(CultureInfo.InvariantCulture) == fileName && x.FileLevelMD5 == md5value);
                                    if (fileInfo != null)
                                    {
                                        fileInfo.IsFileLevelMD5Valid = "Valid";
                                    }
                                    else
                                    {
                                        // A file with no matching entry is added as Invalid under
                                        // its trimmed path, so it is later reported in
                                        // ErrorFileList.
                                        DistinctLSTList.Add(new LST { Name = fileName, IsFileLevelMD5Valid = "Invalid" });
                                    }
                                }
                                // Progress is loopCounter times percentPerFile, where
                                // percentPerFile is 100 divided by _counter. With 200 counted
                                // files each one adds 0.5, so the 50th hashed file shows 25.
                                // Because skipped files are counted but never hashed, the value
                                // can finish below 100.
                                ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                // The carriage return rewrites the same console line on each
                                // update instead of printing a new one.
                                Console.Write("\rValidating USB...{0}%    ", ProgressPercentage);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure on one file restores the active partition, is logged, and
                            // the walk continues with the next file.
                            SetActivePartition();
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Generic Error occured", exception);
                            }
                            Logger.Log("Generic Error occured");
                        }
                    }
                   
                        subDirs = root.GetDirectories();
                        foreach (DirectoryInfo dirInfo in subDirs)
                        {
                            // The unplug flag is checked before each subdirectory. Once it is set,
                            // the time displays are cleared, the timer and stopwatch are stopped,
                            // and the remaining sibling directories are skipped.
                            if (!IsUSBUnPlugged)
                            {
                                // The system volume folder is never descended into, matching the
                                // exclusion in GetFileCount.
                                if (dirInfo.Name != "System Volume Information")
                                {
                                    ValidateUSBFiles(dirInfo);
                                }
                            }
                            else
                            {
                                TimeElapsed = string.Empty;
                                TimeRemaining = string.Empty;
                                if (timer.IsEnabled)
                                {
                                    timer.Stop();
                                }
                                if (stopWatch.IsRunning)
                                {
                                    stopWatch.Stop();
                                }
                                break;
                            }
                        }
                    
                }
            }

            catch (UnauthorizedAccessException exception)
            {
                // After an access or missing-directory error, the active partition is restored
                // only while the key is still plugged in. The rest of this directory is then
                // abandoned.
                if (!IsUSBUnPlugged)
                {
                    SetActivePartition();
                }
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unauthorized Access Exception occured", exception);
                }
                Logger.Log("Unauthorized Access Exception occured");
            }
            catch (DirectoryNotFoundException exception)
            {
                if (!IsUSBUnPlugged)
                {
                    SetActivePartition();
                }
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Directory not found exception occured", exception);
                }
                Logger.Log("Directory not found exception occured");
            }
        }

        /// <summary>
        /// USBs the details.
        /// </summary>
        private void USBDetails()
        {            
            try
            {                
                // Both counters are reset because GetFileCount and ValidateUSBFiles only ever add
                // to them.
                _counter = 0; VerifiedNumber = 0;
                // The root comes from SelectedUSB's drive letter, while the disk information below
                // is read from ConsoleSelectedUSB.
                DriveInfo drive = new DriveInfo(SelectedUSB.DriveLetter);
                DirectoryInfo root = drive.RootDirectory;

                // Files are counted once per entry in PartitionList, and _counter accumulates
                // across all passes. The same root directory is read on each pass, with
                // ChangeActivePartition called between passes when there is more than one
                // partition.
                for (int partition = 0; partition < objDDM.Recovery.PartitionList.Count; partition++)
                {
                    GetFileCount(root);
                    currentPartitionIndex = partition;
                    if (objDDM.Recovery.PartitionList.Count > 1)
                    {
                        USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                    }
                }

                // A total of zero files means the key is treated as empty, and no hashing or
                // reporting follows.
                if (_counter == 0)
                {
                    MessageStatus = "Selected USB key is empty.";
                }
                else
                {
                    for (int partition = 0; partition < objDDM.Recovery.PartitionList.Count; partition++)
                    {
                        currentPartitionIndex = partition;
                        if (_counter != 0)
                        {
                            // Unplugging stops validation of the remaining partitions.
                            if (IsUSBUnPlugged)
                            {
                                break;
                            }
                            // The per-file percentage uses the total from every partition, so
                            // progress continues to rise across partition passes rather than
                            // restarting.
                            percentPerFile = 100.0 / _counter;
                            ISProgressVisible = true;
                            ValidateUSBFiles(root);
                        }
                        currentPartitionIndex = partition;
                        if (objDDM.Recovery.PartitionList.Count > 1)
                        {
                            USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                        }
                    }
                    // The loop walks a ToList copy because items are removed from DuplicateLSTList
                    // inside it. Duplicates matched by hash move to the distinct list. Unmatched
                    // duplicates stay where they are and never appear in ErrorFileList.
                    foreach (var item in DuplicateLSTList.ToList())
                    {
                        if(item.IsFileLevelMD5Valid == "Valid")
                        {
                            DuplicateLSTList.Remove(item);
                            DistinctLSTList.Add(item);
                        }
                    }
                }
                // Progress state is cleared so that a later run starts again from zero.
                ProgressPercentage = 0;
                loopCounter = 0; percentPerFile = 0;

                // A report is produced only when at least one file was counted.
                if (DistinctLSTList != null && _counter > 0)
                {
                    USBDeviceInfo device = new USBDeviceInfo(ConsoleSelectedUSB.DriveLetter);
                    // GetDiskInformation can set MessageStatus to the unplugged or detection-error
                    // values that are checked next.
                    GetDiskInformation(device);
                    if (MessageStatus != Constants.USBUnplugged && MessageStatus != Constants.DriveDetectionError)
                    {
                        // Only the statuses Invalid and Missing count as errors. This code never
                        // assigns Missing, so such entries can only come from the parsed LST data.
                        ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());
                        if (ErrorFileList.Count > 0)
                        {                         
                            // Any failing entry makes the process return the failure exit code.
                            returnCode = (int)applicationExitCode.Failure;
                            Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5 check are displayed below:");
                            // The same text goes to the command log only when createLog is set.
                            // The final flag passed to LogCommandStatements differs between the
                            // header lines and the file lines.
                            if (createLog)
                            {
                                Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5 check are displayed below:",logAssemblyPath, logFileName,true);
                                Logger.LogCommandStatements("List of Invalid Files",logAssemblyPath, logFileName,true);
                            }
                            foreach (LST item in ErrorFileList)
                            {
                                // Each line shows the name and the expected hash. For unexpected
                                // files added during hashing, no expected hash was ever set.
                                string invalidFileLine = item.Name + " - " + item.FileLevelMD5;
                                Console.WriteLine(invalidFileLine);
                                if (createLog)
                                {
                                    Logger.LogCommandStatements(invalidFileLine,logAssemblyPath, logFileName, false);
                                }
                                
                            }
                        }
                        else
                        {
                            Console.WriteLine("\nSuccessfully Validated Recovery USB key");
                            if (createLog)
                            {
                                Logger.LogCommandStatements("Successfully Validated Recovery USB key", logAssemblyPath, logFileName, false);
                            }
                        }
                    }
                    else
                    {
                        // A device problem found by GetDiskInformation is also reported as a
                        // failure, with the status text as the message.
                        returnCode = (int)applicationExitCode.Failure;
                        Console.WriteLine(MessageStatus);
                        if (createLog)
                        {
                            Logger.LogCommandStatements(MessageStatus,logAssemblyPath, logFileName, false);
                        }
                    }                                                                   
                }
            }            
            catch (UnauthorizedAccessException exception)
            {
                // Any error during the run restores the active partition before being logged;
                // nothing is rethrown.
                SetActivePartition();
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unauthorized Access Exception occured", exception);
                }
                Logger.Log("Unauthorized Access Exception occured");
            }
            catch (Exception exception)
            {
                SetActivePartition();
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Generic Error occured", exception);
                }
                Logger.Log("Generic Error occured");
            }
        }

        /// <summary>
        /// Gets the file count.
        /// </summary>
        /// <param name="root">The root.</param>
        private void GetFileCount(DirectoryInfo root)
        {
            // The count is recursive and, unlike ValidateUSBFiles, includes hidden and system
            // files and has no unplug check.
            VerifiedText = "Calculating files .....";
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;
            try
            {
                files = root.GetFiles("*.*");
                if (files != null)
                {
                    foreach (FileInfo fi in files)
                    {
                        // Every file is counted, so _counter can exceed the number of files that
                        // ValidateUSBFiles actually hashes.
                        _counter++;
                    }
                    subDirs = root.GetDirectories();
                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        if (dirInfo.Name != "System Volume Information")
                        {
                            GetFileCount(dirInfo);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                // A directory that cannot be read contributes none of its files or subdirectories,
                // but counting continues in the rest of the tree.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unauthorized Access Exception occured", exception);
                }
                Logger.Log("Unauthorized Access Exception occured");
            }
            catch (DirectoryNotFoundException exception)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Directory not found exception occured", exception);
                }
                Logger.Log("Directory not found exception occured");
            }
            // FileCounter is published at the end of every call, including recursive ones, so it
            // reflects the running total.
            FileCounter = _counter;
        }
        #endregion       

        #region Properties
        /// <summary>
        /// Gets or sets the recovery.
        /// </summary>
        /// <value>The recovery.</value>
        public Recovery Recovery
        {
            get { return _recovery; }
            set
            {                
                _recovery = value;
                OnPropertyChanged("Recovery");
            }
        }
        /// <summary>
        /// Gets or sets the information of USB.
        /// </summary>
        /// <value>The information of USB.</value>
        public ObservableCollection<USBDeviceInfo> USBInfo
        {
            get
            {
                return _USBInfo;
            }
            set
            {
                _USBInfo = value;
                OnPropertyChanged("USBInfo");
            }
        }
        /// <summary>
        /// Gets or sets the selected console drive.
        /// </summary>
        /// <value>The selected console drive.</value>
        public USBDeviceInfo ConsoleSelectedUSB
        {
            get
            {
                return _consoleSelectedUSB;
            }

            set
            {
                _consoleSelectedUSB = value;
                OnPropertyChanged("ConsoleSelectedUSB");
            }
        }
        /// <summary>
        /// Gets or sets the selected USB.
        /// </summary>
        /// <value>The selected USB.</value>
        public USBDeviceInfo SelectedUSB
        {
            get
            {
                return _selectedUSB;
            }
            set
            {
                _selectedUSB = value;
                if(_selectedUSB !=null)
                {
                    // The brand and size of the selected key are copied into static Constants
                    // values each time a non-null key is selected.
                    Constants.USBBrand = _selectedUSB.Name;
                    double usbsize = 0;
                    double.TryParse(_selectedUSB.USBSize, out usbsize);
                    // USBSize is parsed as a double in the current culture and multiplied by 1024,
                    // then floored. For example, "14.9" becomes 15257.6 and then "15257". An
                    // unparsable size yields "0".
                    Constants.USBSize = Math.Floor(usbsize*1024).ToString();
                }        
                // The change notification is raised even when the new value is null.
                OnPropertyChanged("SelectedUSB");
            }
        }
        /// <summary>
        /// Gets or sets the error file list.
        /// </summary>
        /// <value>The error file list.</value>
        public ObservableCollection<LST> ErrorFileList
        {
            get
            {
                return _errorFileList;
            }
            set
            {
                _errorFileList = value;
                OnPropertyChanged("ErrorFileList");
            }
        }
        /// <summary>
        /// Gets or sets the final LST list.
        /// </summary>
        /// <value>The final LST list.</value>
        public ObservableCollection<LST> FinalLSTList
        {
            get
            {
                return _finalLSTList;
            }
            set
            {
                _finalLSTList = value;
                OnPropertyChanged("FinalLSTList");
            }
        }
        #endregion

        //Added to download Missing files 
        #region DownloadMissingFiles        

        public void MyDownloadFile(File objFile)
        {
            long existLen = 0;
            string tmppath = string.Empty;
            long fileLength = 0;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            System.IO.FileStream saveFileStream = null;
            Uri destinationurl = null;
            string destfileloc;

            // The session id is appended with "&SSID=", which assumes that Source already carries
            // a query string.
            destinationurl = new Uri(objFile.Source + "&SSID=" + MainViewModel.GlobalDDMObject.EntitlementResponse.sessionId);

            // The finished file goes to the download location under the file's own name. Data in
            // progress goes to a temporary sibling file.
            destfileloc = System.IO.Path.Combine(Constants.DownloadLocation, objFile.Name);
            try
            {
                // Connectivity is checked before anything is opened. When it fails, only the
                // message box is shown.
                Internetstatus = MainViewModel.IsInternetAvailable();
                if (Internetstatus)
                {
                    // Size of the response (in bytes)
                    long totalDownloaded = 0;

                    // Buffer for reading data
                    int bufSize = 1024 * 1000;

                    tmppath = destfileloc + Constants.tmpfileext;

                    if (System.IO.File.Exists(tmppath))
                    {
                        // The length of an existing temporary file becomes the resume offset.
                        existLen = new System.IO.FileInfo(tmppath).Length;
                    }

                    // With a resume offset the temporary file is appended to; otherwise it is
                    // created or truncated.
                    if (existLen > 0)
                        saveFileStream = new System.IO.FileStream(tmppath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                    else
                        saveFileStream = new System.IO.FileStream(tmppath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);

                    // By default, Content-Length header will not be present
                    httpWebRequest = (HttpWebRequest)WebRequest.Create(destinationurl);
                    // The request is sent as HTTP/1.0.
                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                    Logger.Log("ReDownloading missing/corrupted file Started: " + objFile.Name);
                    // Add header to download only specified part of the file
                    string extraHttpHeader = string.Format("bytes={0}-{1}", existLen, "");

                    Type type = typeof(WebHeaderCollection);
                    MethodInfo priInstanceMethod = type.GetMethod("AddWithoutValidate",
                      BindingFlags.NonPublic | BindingFlags.Instance);
                    // Range is a restricted header on HttpWebRequest's header collection, so it is
                    // added through the non-public AddWithoutValidate method via reflection. If
                    // that method is not found, the call fails inside the general catch below.
                    priInstanceMethod.Invoke(httpWebRequest.Headers, new object[] { "Range", extraHttpHeader });

                    // Get the response
                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    // This will get ONLY the stream for the specified range (not the whole file)
                    System.IO.Stream responseStream = httpWebResponse.GetResponseStream();

                    // This is the size only for that range
                    fileLength = httpWebResponse.ContentLength;

                    // Adjust the size of the file, so we include the total file size
                    long downloadSize = existLen + fileLength;
                    // The running total starts from the bytes already on disk.
                    totalDownloaded += existLen;

                    // ContentLength is -1 when the server sends no length. The read loop runs when
                    // bytes remain or the length is unknown; a zero-length response skips it.
                    if (existLen < downloadSize || fileLength == -1)
                    {
                        DateTime before = DateTime.Now;

                        // Buffer for reading data
                        byte[] buffer = new byte[bufSize];
                        int read;

                        // Data is read in chunks of up to 1,024,000 bytes until the response
                        // stream ends.
                        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            Internetstatus = MainViewModel.IsInternetAvailable();
                            if (Internetstatus)
                            {
                                // The loop blocks here until locker is signaled, so whatever
                                // controls locker can hold the download between chunks.
                                locker.WaitOne();
                                // read data
                                totalDownloaded += read;
                                saveFileStream.Write(buffer, 0, read);

                                var mydiff = (DateTime.Now - before).TotalSeconds;
                                double progress = ((totalDownloaded) / (objFile.Size * Constants.KB));
                            }
                            else
                            {
                                // The chunk already read is still written, so the temporary file
                                // keeps every received byte for a later resume. The failure
                                // message is shown on the UI thread through Dispatcher.Invoke.
                                totalDownloaded += read;
                                saveFileStream.Write(buffer, 0, read);
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MessageProperties(App.LanguageInfo["InternetFailureHeader"], App.LanguageInfo["InternetFailure"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                                    mainVM.IsMessageFlyoutVisible = true;
                                });
                            }
                        }

                        // Close streams
                        responseStream.Close();
                        saveFileStream.Close();

                        httpWebRequest.Abort();
                        httpWebResponse.Close();

                        // When validation fails the temporary file is not renamed, so a later call
                        // resumes from its current length.
                        if (!ValidateDownloadedFile(objFile, false))
                        {
                            // BeginInvoke queues the failure alert on the UI thread without
                            // waiting, while the progress report below runs on this thread.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                            {
                                Logger.Log("Recovery file validation failed");
                                MessageStatus = "ValidationFailed";
                                MessageProperties(App.LanguageInfo["ValidationFailed"], String.Format(App.LanguageInfo["RecoveryFileValidationFailed"], objFile.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                                mainVM.IsMessageFlyoutVisible = true;
                            });
                            var LogMessage = string.Format("Recovery file {0} is Invalid", objFile.Name);
                            Logger.Log(LogMessage);
                            SendProgresstoDDS(Constants.ValidationDone, LogMessage, LogMessage);
                        }
                        else if (RenameTempFile(destfileloc, tmppath))
                        {
                            // The index found in filesList is used to address
                            // objDDM.Recovery.FileList as well, so both lists must hold the same
                            // files in the same order.
                            var fileIndex = filesList.FindIndex(x => x.Name == objFile.Name);
                            var metaFileEntry = new File();
                            if (fileIndex != -1)
                            {
                                metaFileEntry = objDDM.Recovery.FileList[fileIndex];

                                // A new File replaces the entry in both lists. Its metadata comes
                                // from the stored entry, while Name and Source come from the file
                                // just downloaded.
                                var newfile = new File();
                                newfile.CheckSHA = metaFileEntry.CheckSHA;
                                newfile.Copy = metaFileEntry.Copy;
                                newfile.CopyPath = metaFileEntry.CopyPath;
                                newfile.DownloadStatus = metaFileEntry.DownloadStatus;
                                newfile.FileContentList = metaFileEntry.FileContentList;
                                newfile.ISOLevelMD5 = metaFileEntry.ISOLevelMD5;
                                newfile.IsSelected = metaFileEntry.IsSelected;
                                newfile.Key = metaFileEntry.Key;
                                newfile.Name = objFile.Name;
                                newfile.Partition = metaFileEntry.Partition;
                                newfile.Size = metaFileEntry.Size;
                                newfile.Source = objFile.Source;
                                newfile.SType = metaFileEntry.SType;

                                objDDM.Recovery.FileList[fileIndex] = newfile;
                                filesList[fileIndex] = newfile;
                            }
                            Logger.Log("ReDownloading missing/corrupted file Completed: " + objFile.Name);
                        }
                    }
                    else
                        totalDownloaded += downloadSize;
                }
                else
                {
                    // When offline, the alert is set directly on the calling thread, not through
                    // the dispatcher.
                    MessageProperties(App.LanguageInfo["InternetFailureHeader"], App.LanguageInfo["InternetFailure"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                    mainVM.IsMessageFlyoutVisible = true;
                    Logger.Log("Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again."); 
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException(exception.Message, exception);
                }

                // Open streams are closed before retrying so that the temporary file can be
                // reopened for append.
                if (saveFileStream != null)
                    saveFileStream.Close();
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                // Partition serves as the retry counter here. Starting from 0, retries run with 1,
                // 2, 3 and 4, and the call with 4 gives up at this check.
                if (objFile.Partition > 3)
                    return;
                objFile.Partition = objFile.Partition + 1;
                MyDownloadFile(objFile);
            }
            catch (Exception exception)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException(exception.Message, exception);
                }

                Logger.Log(exception.Message);
                // The request and response are released before any retry, because a retry builds
                // its own.
                httpWebRequest = null;
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                httpWebResponse = null;
                // Retries are considered only when the temporary file was opened, that is, when
                // the failure happened after the connectivity check.
                if (saveFileStream != null)
                {
                    saveFileStream.Close();

                    // Past the retry limit, the user is asked through the message box instead of
                    // retrying again.
                    if (objFile.Partition > 3) // file not found in the server hence open popup and take url manually
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageProperties(App.LanguageInfo["FileNotFoundHeading"], App.LanguageInfo["FileNotFoundRegenerateURL"], "", Constants.ExclamatorySymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                            mainVM.IsMessageFlyoutVisible = true;
                            Logger.Log("File not found");
                        });
                    }
                    else
                    {
                        Logger.Log("Retried no:" + objFile.Partition + "- Regenerating the missing/corrupted file");
                        var retryNumber = objFile.Partition + 1;
                        objFile.Partition = retryNumber;
                        // A 403 or 404 in the exception text asks RegenerateURL for a new source.
                        // The regenerated file takes its metadata from the stored entry with the
                        // same name and the incremented retry number.
                        if (exception.Message.Contains("403") || exception.Message.Contains("404")) // file not found in the server hence regenerate the url
                        {
                            var regeneratedFile = RegenerateURL(objFile);
                            if (regeneratedFile != null)
                            {
                                var index = filesList.IndexOf(objFile);
                                var metaFileEntry = objDDM.Recovery.FileList.Where(x => x.Name == objFile.Name).FirstOrDefault();
                                regeneratedFile.CheckSHA = metaFileEntry.CheckSHA;
                                regeneratedFile.Copy = metaFileEntry.Copy;
                                regeneratedFile.DownloadStatus = metaFileEntry.DownloadStatus;
                                regeneratedFile.FileContentList = metaFileEntry.FileContentList;
                                regeneratedFile.ISOLevelMD5 = metaFileEntry.ISOLevelMD5;
                                regeneratedFile.IsSelected = metaFileEntry.IsSelected;
                                regeneratedFile.Key = metaFileEntry.Key;
                                regeneratedFile.Size = metaFileEntry.Size;
                                regeneratedFile.SType = metaFileEntry.SType;
                                regeneratedFile.Partition = retryNumber;
                                MyDownloadFile(regeneratedFile);
                            }
                            else {
                                // When no new URL is produced, the same file is retried with the
                                // incremented counter.
                                MyDownloadFile(objFile);
                            }
                        }
                        else if(exception.Message.ToLower().Contains("range"))
                        {
                            // An error mentioning a range is handled by renaming the temporary
                            // file to its final name as it is, without validation.
                            RenameTempFile(destfileloc, tmppath);
                        }
                        else
                        {
                            // Any other error ends the attempt with a validation-failed alert and
                            // no retry.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                            {
                                MessageStatus = "ValidationFailed";
                                MessageProperties(App.LanguageInfo["ValidationFailed"], String.Format(App.LanguageInfo["RecoveryFileValidationFailed"], objFile.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                                mainVM.IsMessageFlyoutVisible = true;
                            });
                        }
                    }
                }
                else
                {
                    // A failure before the temporary file was opened gets no retry, only the
                    // validation-failed alert.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                    {
                        MessageStatus = "ValidationFailed";
                        MessageProperties(App.LanguageInfo["ValidationFailed"], String.Format(App.LanguageInfo["RecoveryFileValidationFailed"], objFile.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
                        mainVM.IsMessageFlyoutVisible = true;
                    });
                }
            }
        }
        #endregion
    }
}
