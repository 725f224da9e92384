/*
 * Converts drive and partition sizes to gigabytes, checks that the planned partitions fit the
 * chosen USB drive and that the recovery files fit those partitions, checks each recovery ISO by
 * MD5 hash and by per-partition size, and reacts when a drive is removed. ValidateUSBSize uses
 * ConvertMBtoGB for its totals and may enlarge NTFS partitions in the shared list in place.
 * Failures set MessageStatus and, outside command-line mode, cancel the background work through
 * the DoWorkEventArgs when one is passed and post a message flyout to the UI dispatcher. In
 * command-line mode the results go to the console instead. Shared state includes MessageStatus,
 * IsCreateUSBEnable, the mainVM loader and flyout flags, the timer and stopwatch, and the
 * drivePath and fileName fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using File = USBRecoveryCreator.Model.File;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Convert Byte to GB
        /// </summary>
        /// <param name="drivebyteSize">Size in Byte (double)</param>
        /// <returns>Size in GB(double)</returns>
        public double ConvertBytetoGB(double drivebyteSize)
        {
            // Starts at zero so that a failed division returns 0 rather than a partial value.
            double driveSize = 0.0;
            try
            {
                driveSize = drivebyteSize / Constants.GB;
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("USB size convertion failed", ex);
                }
                Logger.Log("USB size convertion failed");
            }
            // Truncates to two decimals instead of rounding, so a size is never reported above its
            // real value; for example, a quotient of 14.567 becomes 1456.7, then 1456, then 14.56.
            return Math.Truncate(driveSize * 100.0) / 100.0;
        }

        /// <summary>
        /// Convert MB to GB
        /// </summary>
        /// <param name="driveMBSize"></param>
        /// <returns></returns>
        public double ConvertMBtoGB(double driveMBSize)
        {
            double driveSize = 0.0;
            try
            {
                // The input is in MB, so dividing by 1024 gives GB; for example, 3000 MB gives
                // 2.9296875, which the truncation below turns into 2.92.
                driveSize = (driveMBSize) / (1024);
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("USB size convertion failed", ex);
                }
                Logger.Log("USB size convertion failed");
            }
            // Uses the same two-decimal truncation as ConvertBytetoGB, so the totals compared in
            // ValidateUSBSize are cut the same way.
            return Math.Truncate(driveSize * 100.0) / 100.0;
        }

        /// <summary>
        /// Select the first USB by default 
        /// </summary>
        public void ComboboxSelectedIndex()
        {
            try
            {
                // When at least one drive is listed, the first one is selected. The create button
                // is turned on only when no worker exists or the worker is idle, so a creation
                // already running can't be started a second time.
                if (_USBInfo.Count > 0)
                {
                    USBSelectedIndex = 0;
                    if (createUSBWorker != null)
                    {
                        if (!createUSBWorker.IsBusy)
                        {
                            IsCreateUSBEnable = true;
                        }
                    }
                    else
                    {
                        IsCreateUSBEnable = true;
                    }
                }
                else
                {
                    // No removable drive is listed: the loader is hidden and the no-drive message
                    // is shown. The message text is filled in later on the dispatcher, while the
                    // flyout flag and the cleared selection are set at once.
                    mainVM.IsLoaderVisible = "Hidden";
                    MessageStatus = Constants.NoUSBFound;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["NoRemovableDrive"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtExit"]);
                        SendProgresstoDDS(Constants.USBkeysizeOrbrand, "Please connect a Removable USB drive.", "USB key size or brand");
                    }));
                    mainVM.IsMessageFlyoutVisible = true;
                    // An index of -1 clears the combobox selection, so no drive stays chosen.
                    USBSelectedIndex = -1;
                    IsCreateUSBEnable = false;
                    Logger.Log("Please connect a Removable USB drive.");
                }
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to set the combobox selected index value", ex);
                }
                Logger.Log("Unable to set the combobox selected index value");
            }
        }

        /// <summary>
        /// Remove the drive
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveDrive(string name)
        {
            bool retValue = false;
            try
            {
                // Finds the removed drive by its drive letter, compared without regard to case; if
                // no listed drive matches, nothing else happens apart from the delay at the end.
                var disk = USBInfo.AsQueryable().Where(d => d.DriveLetter.ToLower() == name.ToLower()).Select(d => d).FirstOrDefault();
                if (disk != null)
                {
                    // Removing a drive other than the selected one only needs the list refreshed;
                    // the refresh is posted to the dispatcher so it runs on the UI thread.
                    if (disk != SelectedUSB)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                           GetUSBDriveList();
                        }));
                    }
                    else
                    {
                        // The selected drive was pulled out. In the UI the timer and stopwatch
                        // stop, the status resets and the list reloads. In command-line mode the
                        // status is printed, an Enter key is sent, and the application shuts down
                        // with exit code -1.
                        retValue = false;
                        MessageStatus = Constants.USBUnplugged;
                        IsUSBUnPlugged = true;
                        if (!isCommandline)
                        {
                            if (timer.IsEnabled)
                            {
                                timer.Stop();
                            }
                            if (stopWatch.IsRunning)
                            {
                                stopWatch.Stop();
                            }
                            ResetStatusProperties();
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                GetUSBDriveList();
                            }));
                        }
                        else
                        {
                            Console.WriteLine("\n" + MessageStatus);
                            System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                            Application.Current.Shutdown(-1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("USB Removal Exception ", ex);
                }
                Logger.Log("USB Removal Exception");
                // This fallback compares the drive letter exactly, with case, unlike the query
                // above, and repeats the unplug handling when the selected drive is the one named.
                if (SelectedUSB.DriveLetter == name)
                {
                    MessageStatus = Constants.USBUnplugged;
                    IsUSBUnPlugged = true;
                    if (!isCommandline)
                    {
                        if (timer.IsEnabled)
                        {
                            timer.Stop();
                        }
                        if (stopWatch.IsRunning)
                        {
                            stopWatch.Stop();
                        }
                        ResetStatusProperties();
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            GetUSBDriveList();
                        }));
                    }
                    else
                    {
                        Console.WriteLine("\n" + MessageStatus);
                        System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                        Application.Current.Shutdown(-1);
                    }
                }
            }
            // Blocks the calling thread for two seconds on every path before returning; retValue
            // is false on all of them.
            Thread.Sleep(2000);
            return retValue;
        }

        /// <summary>
        /// Validates the Partition Size
        /// </summary>
        /// <param name="partitionList"></param>
        /// <param name="drivesize"></param>
        /// <returns></returns>
        public bool ValidateUSBSize(List<Partition> partitionList, double drivesize, DoWorkEventArgs e)
        {
            bool retVal;
            try
            {
                // Partition sizes are summed in MB and then converted to GB, so they can be
                // compared with drivesize, which is also in GB.
                partitionSizeTotal = ConvertMBtoGB(partitionList.Sum(x => x.Size));
                // Takes the ID of the first NTFS partition not labelled WINRE; the null-or-zero
                // check below treats a missing partition as having no ID.
                int? ntfsPartitionId = partitionList.Where(x => x.FileSystem == "NTFS" && x.Label != "WINRE").Select(x => x.ID).FirstOrDefault();
                double remainingSpace = 0;
                if (ntfsPartitionId != null && ntfsPartitionId > 0)
                {
                    // Free space is worked out from the total partition MB, truncated to an int,
                    // and added to every matching NTFS partition. The caller's list is changed in
                    // place, and the total is then computed again.
                    remainingSpace = GetZeroPartitionsize(Convert.ToInt32(partitionList.Sum(x => x.Size)));
                    if (remainingSpace > 0)
                    {
                        partitionList.Where(x => x.FileSystem == "NTFS" && x.Label != "WINRE").ToList().ForEach(x => x.Size += remainingSpace);
                        partitionSizeTotal = ConvertMBtoGB(partitionList.Sum(x => x.Size));
                    }
                }

                // The partitions must fit the drive first; only then is the extracted data checked
                // against the partitions.
                if (partitionSizeTotal <= drivesize)
                {
                    // When only partitions are being created, no files will be extracted, so
                    // fitting the drive is enough.
                    if (!isPartitionOnly)
                    {
                        double totalExtractSize = 0;
                        if (IsNewMetaFile)
                        {

                            // For new meta files, the sizes of type 1 entries are summed and
                            // divided by 1024 before type 0 sizes are added. For example, type 1
                            // entries totalling 2048 and type 0 entries totalling 500 give 2 + 500
                            // = 502, which becomes 0.49 GB.
                            double compressSum = objDDM.Recovery.FileList.Where(x => x.Type == 1).Sum(x => x.Size) / 1024;
                            double normalSum = objDDM.Recovery.FileList.Where(x => x.Type == 0).Sum(x => x.Size);
                            totalExtractSize = ConvertMBtoGB(compressSum + normalSum);
                        }
                        else
                        {
                            totalExtractSize = ConvertMBtoGB(objDDM.Recovery.FileList.Sum(x => x.Size));
                        }

                        if (totalExtractSize <= partitionSizeTotal)
                        {
                            retVal = true;
                        }
                        else
                        {
                            // From here the field holds the size the files need, not the partition
                            // total.
                            partitionSizeTotal = totalExtractSize;
                            MessageStatus = Constants.InsufficientPartitionSize;
                            if (!isCommandline)
                            {
                                if (e != null)
                                {
                                    e.Cancel = true;
                                }
                                if (ntfsPartitionId != null && ntfsPartitionId > 0)
                                {
                                    // Takes back exactly the remainingSpace added earlier, so each
                                    // NTFS partition returns to its first size.
                                    partitionList.Where(x => x.FileSystem == "NTFS" && x.Label != "WINRE").ToList().ForEach(x => x.Size -= remainingSpace); // Just to avoid displaying ui changes of partition
                                }
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    ShowInsufficientPartitionStorageMessage();
                                }));
                            }
                            retVal = false;
                        }
                    }
                    else
                    {
                        retVal = true;
                    }
                }
                else
                {
                    // The partitions are larger than the drive, so the drive can't hold them.
                    MessageStatus = Constants.InsufficientUSBStorage;
                    if (!isCommandline)
                    {
                        if (e != null)
                        {
                            e.Cancel = true;
                        }
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            ShowInsufficientUSBStorageMessage();
                        }));
                    }
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception cancels the work, resets the status and reports the size as not
                // valid.
                if (e != null)
                {
                    e.Cancel = true;
                }
                ResetStatusProperties();
                retVal = false;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Invalid USB partition size", ex);
                }
                Logger.Log("Invalid USB partition size");
            }
            return retVal;
        }

        /// <summary>
        /// Validates the ISO file and its  partition
        /// </summary>
        /// <param name="recovery"></param>
        /// <returns></returns>
        public bool ValidateISOImages(Recovery recovery, DoWorkEventArgs e)
        {
            bool retVal = false;
            // Both lists come from the same Recovery object; each file points to its target
            // partition through its Partition ID.
            List<File> fileList = recovery.FileList;
            List<Partition> partitionList = recovery.PartitionList;
            try
            {
                foreach (var objFile in fileList)
                {
                    // Every ISO is looked for in the folder of FilePath. drivePath and fileName
                    // are overwritten on each pass, so after the loop they describe the last file
                    // handled.
                    drivePath = Path.GetDirectoryName(FilePath);
                    fileName = objFile.Name;
                    if (System.IO.File.Exists(Path.Combine(drivePath, objFile.Name)))
                    {
                        if (isCommandline)
                        {
                            Console.WriteLine(string.Format("Validating {0} recovery ISO file", objFile.Name));
                        }

                        // The hash of the file on disk is compared, without regard to case, with
                        // the expected ISO-level MD5; a mismatch stops the loop at the first bad
                        // file.
                        string md5 = md5Cyrpto.GetFileMD5Hash(Path.Combine(drivePath, objFile.Name));
                        if (string.Compare(md5, objFile.ISOLevelMD5, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            MessageStatus = Constants.CorruptedISO;
                            if (!isCommandline)
                            {
                                if (e != null)
                                {
                                    e.Cancel = true;
                                }
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["InvalidISOFile"], objFile.Name), string.Empty, Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, string.Empty, App.LanguageInfo["txtExit"]);
                                    SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery file {0} has been corrupted.  Therefore, the recovery-media creation process is being canceled.", objFile.Name), "USB creation finished");
                                    Logger.Log(string.Format("Recovery file {0} has been corrupted.  Therefore, the recovery-media creation process is being canceled.", objFile.Name));
                                    mainVM.IsLoaderVisible = "Hidden";
                                    mainVM.IsMessageFlyoutVisible = true;
                                    IsCreateUSBEnable = true;
                                    ResetStatusProperties();
                                }));
                            }
                            retVal = false;
                            break;
                        }
                        // In validation-only mode a file is done once its hash matches, and the
                        // partition-size check below is skipped through the continue.
                        if (isCommandline && isOnlyValidation)
                        {
                            Console.WriteLine(string.Format("Successfully validated {0} recovery ISO file", objFile.Name));
                            if (createLog)
                            {
                                Logger.LogCommandStatements(string.Format("Successfully validated {0} recovery ISO file", objFile.Name), logAssemblyPath, logFileName);
                            }
                            retVal = true;
                        }
                        if (isOnlyValidation)
                        {
                            continue;
                        }

                        // Converts the target partition size from MB to bytes; if no partition has
                        // that ID, FirstOrDefault yields 0, so any file with a size above zero
                        // fails the check.
                        long partitionSizeInBytes = (long)partitionList.Where(x => x.ID == objFile.Partition).Select(y => y.Size * Constants.MB).FirstOrDefault();
                        // Sums every file that targets the same partition, so a shared partition
                        // is checked against all of them together. For example, files of 2500 MB
                        // and 1200 MB against a 4000 MB partition need 3700 MB and pass.
                        long fileBytesToBeCopied = (long)(fileList.Where(x => x.Partition == objFile.Partition).ToList()).Sum(y => y.Size * Constants.MB);

                        if (isCommandline)
                        {
                            // In command-line mode the disk is read again before each check, so a
                            // drive pulled out or a detection error ends the loop.
                            var usbDevice = new USBDeviceInfo(ConsoleSelectedUSB.DriveLetter);
                            GetDiskInformation(usbDevice);
                            if (MessageStatus == Constants.USBUnplugged || MessageStatus == Constants.DriveDetectionError)
                            {
                                retVal = false;
                                break;
                            }
                        }

                        // On success the loop moves to the next file. retVal ends up true only
                        // when every file passes, because any failure breaks out with false; an
                        // empty file list returns false.
                        if (fileBytesToBeCopied <= partitionSizeInBytes)
                        {
                            MessageStatus = Constants.CreatePartitions;
                            if (isCommandline)
                            {
                                Console.WriteLine(string.Format("Successfully validated {0} recovery ISO file", objFile.Name));
                                if (createLog)
                                {
                                    Logger.LogCommandStatements(string.Format("Successfully validated {0} recovery ISO file", objFile.Name), logAssemblyPath, logFileName);
                                }
                            }
                            retVal = true;
                            continue;
                        }
                        else
                        {
                            MessageStatus = Constants.InsufficientPartitionSize;
                            if (!isCommandline)
                            {
                                if (e != null)
                                {
                                    e.Cancel = true;
                                }
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    MessageProperties(App.LanguageInfo["InvalidUSBHeading"], App.LanguageInfo["InsufficientPartitionStorage"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                         false, true, "", App.LanguageInfo["txtExit"]);
                                    SendProgresstoDDS(Constants.USBcreationfinished, "The specified partition size does not match the requirements.", "USB creation finished");
                                    Logger.Log("The specified partition size does not match the requirements.");
                                    mainVM.IsLoaderVisible = "Hidden";
                                    mainVM.IsMessageFlyoutVisible = true;
                                    IsCreateUSBEnable = true;
                                    ResetStatusProperties();
                                }));
                            }
                            retVal = false;
                            break;
                        }
                    }
                    else
                    {
                        // A missing ISO fails the whole check right away, and the message names
                        // the file it could not find.
                        MessageStatus = Constants.ISOFilenotFound;
                        if (!isCommandline)
                        {
                            if (e != null)
                            {
                                e.Cancel = true;
                            }
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], objFile.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                     false, true, "", App.LanguageInfo["txtExit"]);
                                SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery file {0} does not exist in the same location as the META file.", objFile.Name), string.Format("Recovery file {0} does not exist in the same location as the META file.", objFile.Name));
                                Logger.Log(string.Format("Recovery file {0} does not exist in the same location as the META file.", objFile.Name));
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                                ResetStatusProperties();
                            }));
                        }
                        retVal = false;
                        break;
                    }
                }
            }
            catch (PathTooLongException ex)
            {
                // Caught before the general handler, so an overlong path gets its own log message;
                // the cleanup is otherwise the same.
                if (e != null)
                {
                    e.Cancel = true;
                }
                ResetStatusProperties();
                retVal = false;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("File path is too long to read", ex);
                }
                Logger.Log("File path is too long to read");
            }
            catch (Exception ex)
            {
                if (e != null)
                {
                    e.Cancel = true;
                }
                ResetStatusProperties();
                retVal = false;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Invalid Recovery ISO images", ex);
                }
                Logger.Log("Invalid Recovery ISO images");
            }
            return retVal;
        }

        /// <summary>
        /// Picks the high-contrast theme when Windows high contrast is on. The early return keeps
        /// the standard style from replacing it.
        /// </summary>
        public void SetResourceDictionary()
        {
            if (SystemParameters.HighContrast)
            {
                resourceDictionary.Source = new Uri("/View/Themes/HighContrastThemeDictionary.xaml", UriKind.Relative);
                return;
            }
            resourceDictionary.Source = new Uri("/View/Themes/StandardStyles.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Asks, after a successful creation, whether to delete the zip, using yes and no buttons.
        /// Unlike the failure paths in this file, it calls MessageProperties directly instead of
        /// through the dispatcher. MessageStatus is set to DeleteISOInformation, and the create
        /// button is turned back on.
        /// </summary>
        public void DeleteISOConfirmation()
        {
            MessageProperties(App.LanguageInfo["SuccessfullyCreated"], App.LanguageInfo["DeleteZipInformation"], App.LanguageInfo["Confirmation"], Constants.QuestionSymbol, "ConfirmMessageBoxBackgroundColorBrush",
                                  true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
            SendProgresstoDDS(Constants.USBcreationfinished, "", Constants.DeleteZIPInformation);
            Logger.Log(Constants.DeleteZIPInformation);
            MessageStatus = Constants.DeleteISOInformation;
            IsCreateUSBEnable = true;
            mainVM.IsLoaderVisible = "Hidden";
            mainVM.IsMessageFlyoutVisible = true;
        }
    }
}
