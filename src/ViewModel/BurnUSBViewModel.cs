/*
 * Carries out the partition and format steps of writing a recovery image to a USB key, and holds
 * the shared state, bound properties, commands and helpers of the view model behind the
 * key-creation screen and its command-line mode. A multi-partition run calls PartitionUSB, then
 * FormatUSB. PartitionUSB turns the recovery's partition list into parallel size, file-system and
 * boot-record arrays for the native partitioner and then stamps a sector. FormatUSB formats every
 * partition through one drive letter by rotating which partition is mounted. The single-partition
 * path runs SinglePartitionUSB, SinglePartitionUSBFormat and SinglePartitionUSBCopyFiles in that
 * order. Steps report through shared fields rather than return values: MessageStatus names the
 * outcome, flags such as isPartitioningCompleted and IsFormattingCompleted record success, and
 * ProgressPercentage goes to the BackgroundWorker or to the console depending on isCommandline.
 */
using DiscUtils.Udf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using File = System.IO.File;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Rebuilds the selected key's partition table from objDDM.Recovery.PartitionList. It is
        /// meant to run on the worker thread, because on failure it posts the message flyout to the
        /// application dispatcher instead of touching the UI directly. The caller reads
        /// isPartitioningCompleted and MessageStatus to learn the result. The method returns early
        /// without an exception on cancellation, on a busy drive and on a failed SetPartitions.
        /// </summary>
        public void PartitionUSB(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                Logger.Log("Partition Started");
                // Running total of the sizes of the partitions already processed, used only when a
                // later entry has size zero and must take what is left of the key.
                int partialsize = 0;
                var partitionInfo = objDDM.Recovery.PartitionList;
                // The three arrays are parallel by partition index and are handed together to
                // SetPartitions, with part_num as their length.
                int[] partsize = new int[partitionInfo.Count];
                int[] filesystem = new int[partitionInfo.Count];
                int[] has_mbr = new int[partitionInfo.Count];

                for (int i = 0; i < partitionInfo.Count; i++)
                {
                    // Cancellation is checked before each partition is sized. Nothing has been
                    // written to the disk yet, so stopping here leaves the key as it was.
                    if (worker.CancellationPending)
                    {
                        if (e != null)
                            e.Cancel = true;
                        ResetStatusProperties();
                        return;
                    }
                    // Each partition adds a one-second pause before its progress is reported, so a
                    // list of four partitions spends at least four seconds in this loop.
                    Thread.Sleep(1000);
                    // Progress is the share of partitions processed so far, rounded up. With 4
                    // partitions the steps are ceil(25)=25, 50, 75 and 100.
                    ProgressPercentage = Convert.ToInt32(Math.Ceiling((i + 1) * (100.0 / partitionInfo.Count)));
                    StrProgress = ProgressPercentage + "%";

                    // In window mode progress goes through the worker to the bound UI. In
                    // command-line mode a carriage return rewrites the same console line.
                    if (!isCommandline)
                    {
                        worker.ReportProgress(ProgressPercentage);
                    }
                    else
                    {
                        Console.Write("\rPartitioning...{0}%    ", ProgressPercentage);
                    }

                    // The format is compared without regard to case. NTFS and EXFAT get the same
                    // code 1, and a format matching none of the three names leaves the array's
                    // default 0.
                    if (partitionInfo[i].Format.ToUpper() == "FAT32")
                        filesystem[i] = 0;
                    else if (partitionInfo[i].Format.ToUpper() == "NTFS")
                        filesystem[i] = 1;
                    else if (partitionInfo[i].Format.ToUpper() == "EXFAT")
                        filesystem[i] = 1;

                    // Only the first partition is flagged for a master boot record.
                    if (i == 0)
                        has_mbr[i] = 1;
                    else
                        has_mbr[i] = 0;

                    // Sizes are treated as whole MB here, the unit GetZeroPartitionsize also uses,
                    // and the value must fit in an int or Convert throws into the outer catch.
                    partsize[i] = Convert.ToInt32(partitionInfo[i].Size);

                    // A size of zero means "the rest of the key": the key's MB minus everything
                    // summed so far. The loop then stops, so entries after it keep size 0 in the
                    // arrays. Example: a 14.5 GB key after one 4096 MB partition gives
                    // floor(14.5×1024)−4096 = 14848−4096 = 10752 MB.
                    if (partsize[i] == 0)
                    {
                        partsize[i] = GetZeroPartitionsize(partialsize);
                        break;
                    }

                    // This comparison is exact and case-sensitive, unlike the ToUpper checks
                    // above. Only a partition whose Format equals Constants.FileSystemType[0] is
                    // capped at Constants.FAT32MaxPartitionSize.
                    if (partsize[i] >= Constants.FAT32MaxPartitionSize && partitionInfo[i].Format == Constants.FileSystemType[0])
                    {
                        partsize[i] = Constants.FAT32MaxPartitionSize;
                    }
                    // The capped size, not the requested one, is added, so a following zero-size
                    // partition receives the space the cap freed.
                    partialsize = partialsize + partsize[i];
                }

                // part_num is the full list count even when the loop stopped early at a zero-size
                // entry.
                int part_num = partitionInfo.Count;
                string driveId = SelectedUSB.DriveID;
                try
                {
                    // The drive is checked before DeletePartitions so that a key in use keeps its
                    // existing partitions. In that case isPartitioningCompleted is left as it was.
                    if(!USBComponentManager.CheckDriveStatus(driveId))
                    {
                        // The command line checks PartitionFailed; the message flyout checks Driveisinuse.
                        MessageStatus = isCommandline ? Constants.PartitionFailed : Constants.Driveisinuse;
                        if (!isCommandline)
                        {
                            if (e != null)
                                e.Cancel = true;

                            // The flyout and loader properties belong to the UI thread, so they
                            // are set through BeginInvoke. That call returns at once, and the
                            // method goes on to return before the flyout appears.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["Driveisinuse"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                                SendProgresstoDDS(Constants.USBpartitioning, Constants.Driveisinuse, "USB partitioning");
                                Logger.Log(Constants.Driveisinuse);
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                            }));
                        }
                        // The worker's e.Cancel, set just above in window mode, tells
                        // RunWorkerCompleted that the run was cancelled rather than completed.
                        return;
                    }                   
                    //Clean existing partitions
                    USBComponentManager.DeletePartitions(driveId);
                    //Set Partitions
                    if (USBComponentManager.SetPartitions(partsize, filesystem, has_mbr, part_num, driveId) == 0)
                    {
                        // SetPartitions signals failure with 0. By this point DeletePartitions has
                        // already run, so a failure leaves the key without its old partitions.
                        isPartitioningCompleted = false;
                        MessageStatus = Constants.PartitionFailed;
                        if (!isCommandline)
                        {
                            if (e != null)
                                e.Cancel = true;

                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["PartitionFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                                SendProgresstoDDS(Constants.USBpartitioning, Constants.PartitionFailed, "USB partitioning");
                                Logger.Log("Partition Failed");
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                            }));
                        }
                        return;
                    }
                    else
                    {
                        // The flag is set before the sector write, so a failure inside
                        // WriteValuetoSector, which only logs, still counts as a completed
                        // partitioning.
                        isPartitioningCompleted = true;
                    }
                    // The sector value is written only after partitions were created successfully,
                    // since deleting and recreating the table comes first.
                    WriteValuetoSector();                    
                }
                catch (EntryPointNotFoundException ex)
                {
                    // This exception comes from the runtime when a native function the partitioner
                    // binds to cannot be found. It is handled here so the outer catch does not run
                    // as well.
                    isPartitioningCompleted = false;
                    // When the key was unplugged, MessageStatus keeps its value and no flyout is
                    // shown. Only the completion flag and the log record the failure.
                    if (!IsUSBUnPlugged)
                    {
                        MessageStatus = Constants.PartitionFailed;
                        if (!isCommandline)
                        {
                            if (e != null)
                                e.Cancel = true;

                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["PartitionFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                                // The stack trace, not a fixed constant, is sent as the detail of
                                // this step to the support site.
                                SendProgresstoDDS(Constants.USBpartitioning, ex.StackTrace, "USB partitioning");
                                Logger.Log("Partition Failed");
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                                ResetStatusProperties();
                            }));
                        }
                    }
                    // The short message is always logged. The full exception is logged only when
                    // Constants.IsExtensiveLog is set; the other catch blocks in this file follow
                    // the same rule.
                    if (Constants.IsExtensiveLog)
                    {
                        Logger.LogException("Unable to make partiitons in USB Key", ex);
                    }
                    Logger.Log("Unable to make partiitons in USB Key");
                }

            }
            catch (Exception ex)
            {
                // Catches any other exception, including a failed Convert of a partition size and
                // a missing SelectedUSB. Its handling matches the inner catch, except that no
                // "Partition Failed" line is logged.
                isPartitioningCompleted = false;
                if (!IsUSBUnPlugged)
                {
                    MessageStatus = Constants.PartitionFailed;
                    if(!isCommandline)
                    {
                        if (e != null)
                            e.Cancel = true;

                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                        {
                            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["PartitionFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                            SendProgresstoDDS(Constants.USBpartitioning, ex.StackTrace, "USB partitioning");
                            IsCreateUSBEnable = true;
                            mainVM.IsLoaderVisible = "Hidden";
                            mainVM.IsMessageFlyoutVisible = true;
                            ResetStatusProperties();
                        }));
                    }
                }
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Partition creation failed", ex);
                }
                Logger.Log("Partition creation failed");
            }
        }

        /// <summary>
        /// Command-line variant that puts one partition over the whole key, after checking that the
        /// file at FilePath fits. It writes progress only to the console, reports through
        /// MessageStatus, and unlike the multi-partition path rethrows unexpected exceptions to its
        /// caller.
        /// </summary>
        public void SinglePartitionUSB()
        {
            try
            {
                int[] size = new int[1];
                int[] filesystem = new int[1];
                int[] has_mbr = new int[1];
                string driveSize = SelectedUSB.USBSize;
                double usbSize;
                int totalSize = 0;
                // SelectedUSB.USBSize holds the size in GB as text. If it does not parse,
                // totalSize stays 0, so any non-empty file fails the size check below.
                if (double.TryParse(driveSize, out usbSize))
                {
                    // GB to whole MB, rounded down: a "7.5" key becomes floor(7.5×1024) = 7680 MB.
                    totalSize = Convert.ToInt32(Math.Floor(usbSize * 1024));
                }

                size[0] = totalSize;
                // Code 1 is the same code PartitionUSB gives NTFS and EXFAT partitions, and the
                // single partition carries the boot-record flag.
                filesystem[0] = 1;
                has_mbr[0] = 1;

                int part_num = 1;

                string driveId = SelectedUSB.DriveID;
                //check the file existance
                if (File.Exists(FilePath))
                {
                    FileInfo fi = new FileInfo(FilePath);
                    // The MB count is widened to long before it is multiplied by Constants.MB, so
                    // large keys do not overflow int.
                    long usbSizeInBytes = Convert.ToInt64(totalSize) * Constants.MB;
                    // A file exactly as large as the key still passes. Otherwise nothing on the
                    // disk is touched and MessageStatus becomes InsufficientUSBStorage.
                    if (fi.Length <= usbSizeInBytes)
                    {
                        try
                        {
                            // The pause and the fixed 50% console output only pace the display. No
                            // real progress is measured.
                            Thread.Sleep(1000);
                            Console.Write("\rPartitioning...{0}%    ", 50);
                            //Clean existing partitions
                            USBComponentManager.DeletePartitions(driveId);
                            //Set Partitions
                            if (USBComponentManager.SetPartitions(size, filesystem, has_mbr, part_num, driveId) == 0)
                            {
                                // As in PartitionUSB, a return of 0 from SetPartitions is failure,
                                // and the old partitions are already deleted.
                                MessageStatus = Constants.PartitionFailed;
                                Logger.Log(Constants.PartitionFailed);
                                return;
                            }
                            else
                            {
                                Console.Write("\rPartitioning...{0}%    ", 100);
                            }
                            // The sector is stamped only after a successful SetPartitions, as in
                            // the multi-partition path.
                            WriteValuetoSector();
                        }
                        catch (EntryPointNotFoundException ex)
                        {
                            // A missing native entry point is not rethrown and gets no plain log
                            // line. Only MessageStatus and the extensive log record it.
                            MessageStatus = Constants.PartitionFailed;
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to make partiitons in USB Key", ex);
                            }
                        }
                    }
                    else
                    {
                        // The file does not fit, so the key is left untouched.
                        MessageStatus = Constants.InsufficientUSBStorage;
                    }
                }
                else
                {
                    // A missing file is checked before anything else touches the disk.
                    MessageStatus = Constants.ISOFilenotFound;
                }
            }
            catch (Exception exp)
            {
                MessageStatus = Constants.PartitionFailed;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Partition creation failed for single partition usb", exp);
                }
                Logger.Log("Partition creation failed for single partition usb");
                // Rethrowing after setting MessageStatus lets the command-line caller see the
                // exception as well as the status.
                throw;
            }
        }

        /// <summary>
        /// Formats the single partition as FAT32 under Constants.SinglePartitionVolumeName. A false
        /// result from FormatDrive and an exception both end as MessageStatus = FormatFailed, and
        /// no exception is rethrown.
        /// </summary>
        public void SinglePartitionUSBFormat()
        {
            try
            {
                Console.Write("\rFormatting....{0}%     ", 10);
                Thread.Sleep(1000);
                Console.Write("\rFormatting....{0}%     ", 50);
                driveLetter = SelectedUSB.DriveLetter;
                // The letter is the second-to-last character of DriveLetter. For a value like
                // "E:", the form SinglePartitionUSBCopyFiles extends with "\\", this gives 'E'.
                char letter = driveLetter[driveLetter.Length - 2];
                // The final true argument is passed the same way in every FormatDrive call in this
                // file.
                if (USBDriveFormatter.FormatDrive(letter, Constants.SinglePartitionVolumeName, "FAT32", true))
                {
                    Console.Write("\rFormatting....{0}%     ", 100);
                }
                else
                {
                    MessageStatus = Constants.FormatFailed;
                }
            }
            catch (Exception ex)
            {
                MessageStatus = Constants.FormatFailed;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to format single partition usb", ex);
                }
                
                Logger.Log("Unable to format single partition usb");
            }
        }

        /// <summary>
        /// Counts the files inside the image at filePath\fileName and, when there are any, extracts
        /// them to the root of the selected key through ExtractISO. It stores drivePath and
        /// this.fileName for later steps. It reports only through MessageStatus and the log; every
        /// exception stops here.
        /// </summary>
        public void SinglePartitionUSBCopyFiles(BackgroundWorker copyBackgroundWorker, string filePath, string fileName, DoWorkEventArgs e)
        {
            try
            {
                if (File.Exists(Path.Combine(filePath, fileName)))
                {
                    // drivePath keeps the folder, and the filePath parameter is reused to hold the
                    // full path of the image.
                    drivePath = filePath;
                    filePath = Path.Combine(drivePath, fileName);
                    // Extraction goes to the root of the key's drive, for example "E:" becomes
                    // "E:\".
                    string destinationPath = SelectedUSB.DriveLetter + "\\";
                    string path = Path.Combine(drivePath, fileName);
                    this.fileName = fileName;
                    try
                    {
                        using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The image is read as a UDF file system with 2048-byte sectors, the
                            // usual sector size of optical disc images. The stream is opened
                            // read-only, and other readers are still allowed.
                            UdfReader udfReader = new UdfReader(file, 2048);
                            GetFileCount(udfReader.Root);
                            // The reader is disposed inside the using block, and the using block
                            // then closes the file stream.
                            udfReader.Dispose();
                        }
                    }
                    catch (Exception exe)
                    {
                        // A failure to read the image sets this literal text instead of a
                        // Constants value, and the count check below still runs.
                        MessageStatus = "Failed to extract Recovery file.";
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("Unable to get file count for single partition usb key", exe);
                        }
                       
                        Logger.Log("Unable to get file count for single partition usb key");
                    }

                    // GetFileCount leaves its count in _counter, and an empty image is reported as
                    // Constants.EmptyISO without copying anything.
                    if(_counter > 0)
                    {
                        try
                        {
                            // The worker and its event arguments are passed on, so ExtractISO can
                            // report progress and observe cancellation.
                            ExtractISO(filePath, destinationPath, copyBackgroundWorker, e);
                        }
                        catch (Exception ex)
                        {
                            MessageStatus = Constants.CopyFailed;
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to extract and copy files to single partition usb key", ex);
                            }
                            
                            Logger.Log("Unable to extract and copy files to single partition usb key");
                        }
                    }
                    else
                    {
                        MessageStatus = Constants.EmptyISO;
                        Logger.Log(Constants.EmptyISO);
                    }
                }
                else
                {
                    MessageStatus = Constants.ISOFilenotFound;
                    Logger.Log(Constants.ISOFilenotFound);
                }
            }
            catch (Exception ex)
            {
                // This outer catch leaves MessageStatus unchanged, so a caller sees whatever
                // status was set before the exception.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to copy files to single partition usb key", ex);
                }
                
                Logger.Log("Unable to copy files to single partition usb key");
            }            
        }
        /// <summary>
        /// Format the Given USB Partitions
        /// </summary>
        public void FormatUSB(BackgroundWorker createUSBWorker, DoWorkEventArgs e)
        {
            // Formats each partition of the recovery list through the one drive letter of the
            // selected key, checking the drive first. It reports success through
            // IsFormattingCompleted and failure through MessageStatus and, in window mode, the
            // flyout. Any format failure is rethrown into the outer catch.
            try
            {
                var partitionInfo = objDDM.Recovery.PartitionList;
                string format = "";
                string label = "";
                driveLetter = SelectedUSB.DriveLetter;
                // As in SinglePartitionUSBFormat, the letter is the second-to-last character of
                // DriveLetter, so "E:" gives 'E'. Every partition is formatted through this one
                // letter.
                char letter = driveLetter[driveLetter.Length - 2];

                // A busy drive ends the step before any format, and IsFormattingCompleted keeps
                // its previous value.
                if (!USBComponentManager.CheckDriveStatus(SelectedUSB.DriveID))
                {
                    // The command line checks FormatFailed; the message flyout checks Driveisinuse.
                    MessageStatus = isCommandline ? Constants.FormatFailed : Constants.Driveisinuse;
                    if (!isCommandline)
                    {
                        if (e != null)
                            e.Cancel = true;

                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                        {
                            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["Driveisinuse"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                            SendProgresstoDDS(Constants.USBformatting, Constants.Driveisinuse, "USB formatting");
                            Logger.Log(Constants.Driveisinuse);
                            IsCreateUSBEnable = true;
                            mainVM.IsLoaderVisible = "Hidden";
                            mainVM.IsMessageFlyoutVisible = true;
                        }));
                    }
                    return;
                }

                // Progress follows the partition index the same way as in PartitionUSB: with 4
                // partitions it reports 25, 50, 75 and 100.
                for (int i = 0; i < partitionInfo.Count; i++)
                {
                    if (createUSBWorker.CancellationPending)
                    {
                        if (e != null)
                            e.Cancel = true;

                        ResetStatusProperties();
                        return;
                    }
                    ProgressPercentage = Convert.ToInt32(Math.Ceiling((i + 1) * (100.0 / partitionInfo.Count)));
                    StrProgress = ProgressPercentage + "%";
                    if (!isCommandline)
                    {
                        createUSBWorker.ReportProgress(ProgressPercentage);
                    }
                    else
                    {
                        Console.Write("\rFormatting...{0}%    ", ProgressPercentage);
                    }

                    if (i == 0)
                    {
                        format = partitionInfo[i].Format;
                        // Spaces are removed from the first partition's label only. Later
                        // partitions keep their label exactly as listed, and SetActivePartition
                        // compares labels without spaces.
                        label = partitionInfo[i].Label.Replace(" ", "");
                        if (!USBDriveFormatter.FormatDrive(letter, label, format, true))
                            throw new Exception(Constants.FormatFailed);
                    }
                    else
                    {
                        format = partitionInfo[i].Format;
                        label = partitionInfo[i].Label;
                        try
                        {
                            // Before each later partition is formatted, the partitions are rotated
                            // by one so that the next one is mounted under the same letter. A
                            // failed rotation is only logged, and the format below still runs on
                            // whatever volume holds the letter.
                            USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, partitionInfo.Count);
                        }
                        catch (Exception ex)
                        {
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to change active partition", ex);
                            }
                            
                            Logger.Log("Unable to change active partition");
                        }
                        try
                        {
                            // Any format failure is rethrown, so the remaining partitions are
                            // skipped and the outer catch marks the whole step failed.
                            if (!USBDriveFormatter.FormatDrive(letter, label, format, true))
                                throw new Exception(Constants.FormatFailed);
                        }
                        catch (Exception ex)
                        {
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to format partition", ex);
                            }                            
                            Logger.Log("Unable to format partition");
                            throw;
                        }
                    }
                }

                if (!isCommandline)
                {
                    // The final 100 is sent even though the loop already reported 100 for the last
                    // partition, and only in window mode.
                    createUSBWorker.ReportProgress(100);
                }

                // The loop made N−1 rotations for N partitions. This one makes N, which brings the
                // first partition back to the drive letter, given that each call rotates by one as
                // SetActivePartition relies on.
                if (partitionInfo.Count > 1)
                {
                    USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, partitionInfo.Count);
                }
                // In partition-only mode the first partition's label is also checked, and the key
                // is rotated further until that label is mounted.
                if (isPartitionOnly)
                {
                    SetActivePartition();
                }
                // Success is recorded only after every partition was formatted and the rotations
                // ran.
                IsFormattingCompleted = true;
            }
            catch (Exception ex)
            {
                // MessageStatus is set to FormatFailed even when the key was unplugged. Only the
                // flyout is skipped in that case, unlike PartitionUSB.
                IsFormattingCompleted = false;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to Format USB key", ex);
                }
                
                Logger.Log("Unable to Format USB key");
                MessageStatus = Constants.FormatFailed;
                if (!isCommandline && !IsUSBUnPlugged)
                {
                    if (e != null)
                        e.Cancel = true;

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["FormattingFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                        SendProgresstoDDS(Constants.USBformatting, ex.StackTrace, "USB formatting");
                        IsCreateUSBEnable = true;
                        mainVM.IsLoaderVisible = "Hidden";
                        mainVM.IsMessageFlyoutVisible = true;
                        ResetStatusProperties();
                    }));
                }
            }
        }
    }

    /// <summary>
    /// The part of BurnUSBViewModel the other parts use: constructor, state, bound properties, commands and helpers.
    /// </summary>
    public partial class BurnUSBViewModel
    {
        #region Fields

        /// <summary>
        /// The main view model (loader, message flyout, step list).
        /// </summary>
        private MainViewModel mainVM;

        /// <summary>
        /// Path behind FilePath. Set only through the property, so bindings are notified.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Name of the image last handed to SinglePartitionUSBCopyFiles.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Folder of the image or META file. ValidateDownloadedFile joins it with a file name to
        /// find the copy beside the META file.
        /// </summary>
        private string drivePath;
        /// <summary>
        /// Selected key's drive letter, read again from SelectedUSB at the start of each format
        /// step.
        /// </summary>
        private string driveLetter;
        private string assemblyPath;
        private string logAssemblyPath;
        private string logFileName;
        private string logFilePath;
        private string cmdDriveLetter;
        private string isoFileName;

        /// <summary>
        /// Format of the partition being written (checked against FAT32's 4 GB file limit).
        /// </summary>
        private string currentPartitionFormat = string.Empty;

        /// <summary>
        /// Step the worker runs (e.Argument of CreateWorker_DoWork).
        /// </summary>
        private string executionState;

        // Command-line flags.
        private bool createLog;
        /// <summary>
        /// Selects console output instead of worker progress, and it suppresses every dispatcher
        /// flyout in the steps above.
        /// </summary>
        private bool isCommandline;
        private bool isOnlyValidation;
        /// <summary>
        /// When set, FormatUSB ends with SetActivePartition.
        /// </summary>
        private bool isPartitionOnly;

        /// <summary>
        /// Flag of META-file validation, kept beside IsNewMetaFile.
        /// </summary>
        private bool IsMETAFileValidation;
        /// <summary>
        /// Set by GetINIInfo when the recovery lists manual files, and cleared by
        /// BrowseRelayCommand before a new META file is read.
        /// </summary>
        private bool IsNewMetaFile;

        // Steps done, in the order CreateWorker_RunWorkerCompleted runs them.
        private bool isSizeValid;
        private bool isISOValid;
        /// <summary>
        /// Set by PartitionUSB after SetPartitions and cleared on any partition failure.
        /// </summary>
        private bool isPartitioningCompleted;
        /// <summary>
        /// Set by FormatUSB only after all partitions are formatted and rotated.
        /// </summary>
        private bool IsFormattingCompleted;
        private bool _isBurningCompleted;
        private bool IsUSBValidationCompleted;
        private bool IsUCTProcessCompleted;
        private bool isShowHideUSBWindow;

        private bool _isCreateUSBEnable;
        private bool _isProgressVisible;
        private bool _isByteProgressVisible;
        private int progressPercentage;
        private string _progressStatus;
        private string _strProgress;
        private string _processText;
        private string _timeElapsed;
        private string _timeRemaining;
        private string _verifiedText;
        private string initTimeRemaining;
        private int VerifiedNumber;
        /// <summary>
        /// -1 means no key is selected, matching a list control's selection index when nothing is
        /// chosen.
        /// </summary>
        private int _usbSelectedIndex = -1;
        /// <summary>
        /// Initial screen: the META choice is shown and the key choice and progress are collapsed.
        /// The constructor switches to the key choice in download mode.
        /// </summary>
        private string _selectRecoveryVisibility = "Visible";
        private string _selectUSBVisibility = "Collapsed";
        private string _createUSBVisibility = "Collapsed";

        /// <summary>
        /// Number of files to copy or check.
        /// </summary>
        private int _counter;
        private int loopCounter;
        private int currentPartitionIndex;

        /// <summary>
        /// Percent per file (100 / _counter).
        /// </summary>
        private double percentPerFile;

        /// <summary>
        /// Sum of the partition sizes in GB.
        /// </summary>
        private double partitionSizeTotal;
        /// <summary>
        /// Total bytes of the copy. UpdateElapsedTime stops the timer once totalBytesRead reaches
        /// it.
        /// </summary>
        private long maxBytes;
        /// <summary>
        /// Bytes copied so far, which drive the remaining-time estimate.
        /// </summary>
        private long totalBytesRead;
        private long dProgressPercentage;

        /// <summary>
        /// Copy speed assumed for the first remaining-time estimate, in bytes per second.
        /// </summary>
        private long copyBytesPerSecond = Constants.BufferSize * 1024L * 1024L;

        /// <summary>
        /// Exit code of a command-line operation.
        /// </summary>
        private int returnCode;

        private List<LST> DistinctLSTList;
        private List<LST> DuplicateLSTList;
        private List<LST> LSTlist;
        private List<Model.File> DuplicateList;
        private List<Model.File> filesList;
        private List<string> IsoFileNamesList;
        private LST fileInfo;
        private ObservableCollection<USBDeviceInfo> _USBInfo;
        private USBDeviceInfo _selectedUSB;
        private USBDeviceInfo _consoleSelectedUSB;
        private ObservableCollection<LST> _errorFileList;
        private ObservableCollection<LST> _finalLSTList;
        private Recovery _recovery;

        /// <summary>
        /// Brushes of the message flyout (SetResourceDictionary).
        /// </summary>
        private ResourceDictionary resourceDictionary;
        /// <summary>
        /// Source of the elapsed time shown while copying. UpdateElapsedTime reads it and stops it
        /// when the copy is done.
        /// </summary>
        private Stopwatch stopWatch;

        /// <summary>
        /// Ticks every second while copying and updates TimeElapsed and TimeRemaining.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Remaining time used before the first byte is counted. The elapsed time is subtracted
        /// from it on each tick.
        /// </summary>
        private TimeSpan estimatedCopyTime;
        private TimeSpan timeSpanElapsed;
        private DateTime start;

        /// <summary>
        /// Lets the download of a missing file go on (signaled).
        /// </summary>
        private ManualResetEvent locker;
        private DriverWindow window;
        private UsbStateChangedEventHandler handler;
        private BackgroundWorker worker;
        private MenuItems objMenu;
        private bool Internetstatus;
        private MD5Cryptography md5Cyrpto;
        private SHA256Cryptography sha256;

        private RelayCommand _browseRelayCommand;
        private RelayCommand _createRelayCommand;
        private RelayCommand _exitRelayCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the view model of the BurnUSB screen (and of the command line). In download mode it takes the
        /// META file of Constants.DownloadLocation and lists the USB keys.
        /// </summary>
        /// <param name="mainVM">The main view model.</param>
        /// <param name="objDDM">The DDM to start from (the META file's DDM replaces it).</param>
        public BurnUSBViewModel(MainViewModel mainVM, DDM objDDM)
        {
            // objDDM can later be replaced by GetINIInfo or by reading the META file.
            this.mainVM = mainVM;
            this.objDDM = objDDM;

            // One worker runs every step. It reports progress and supports cancellation because
            // the steps check CancellationPending and call ReportProgress.
            createUSBWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            createUSBWorker.DoWork += CreateWorker_DoWork;
            createUSBWorker.ProgressChanged += CreateWorker_ProgressChanged;
            createUSBWorker.RunWorkerCompleted += CreateWorker_RunWorkerCompleted;

            // The lists and collections start empty rather than null, so later code can add to
            // them without checks.
            DistinctLSTList = new List<LST>();
            DuplicateLSTList = new List<LST>();
            LSTlist = new List<LST>();
            DuplicateList = new List<Model.File>();
            filesList = new List<Model.File>();
            IsoFileNamesList = new List<string>();
            _USBInfo = new ObservableCollection<USBDeviceInfo>();
            _errorFileList = new ObservableCollection<LST>();
            _finalLSTList = new ObservableCollection<LST>();

            stopWatch = new Stopwatch();
            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // UpdateElapsedTime can set bound properties without BeginInvoke.
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += UpdateElapsedTime;
            md5Cyrpto = new MD5Cryptography();
            sha256 = new SHA256Cryptography();
            objMenu = new MenuItems();
            // The event starts signaled, so a wait on it passes at once until some code resets it.
            locker = new ManualResetEvent(true);
            // The dictionary is created before SetResourceDictionary fills it with the flyout
            // brushes.
            resourceDictionary = new ResourceDictionary();
            SetResourceDictionary();

            // The flyout's buttons act on this view model's MessageStatus.
            mainVM.MessageBoxVM.RequestPage = "BurnUSB";

            // In download mode the META file is taken from Constants.DownloadLocation. A plain
            // .rmf file is preferred, then the same name with Constants.progressfileext. When
            // neither exists FilePath is an empty string.
            if (Constants.IsDMT)
            {
                // The META file is renamed to .prg while a key is being created.
                FilePath = Directory.GetFiles(Constants.DownloadLocation, "*.rmf").FirstOrDefault()
                           ?? Directory.GetFiles(Constants.DownloadLocation, "*.rmf" + Constants.progressfileext).FirstOrDefault()
                           ?? string.Empty;
                // The META choice is skipped, and the screen opens on the USB key choice.
                SelectRecoveryVisibility = "Collapsed";
                SelectUSBVisibility = "Visible";
                // The recovery is read before the USB keys are listed.
                GetRecoveryInfo();
                GetUSBDriveList();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// State of the last step, checked by the caller and by the message flyout's buttons.
        /// </summary>
        public string MessageStatus { get; set; } = string.Empty;

        /// <summary>
        /// Worker that runs the steps of creating the key (argument = the step).
        /// </summary>
        public BackgroundWorker createUSBWorker { get; set; }

        /// <summary>
        /// The recovery (partitions, files, manual files) of the META or INI file.
        /// </summary>
        public DDM objDDM { get; set; }

        /// <summary>
        /// Whether the selected USB key was removed.
        /// </summary>
        public bool IsUSBUnPlugged { get; set; }

        /// <summary>
        /// Whether the user accepted the partition question.
        /// </summary>
        public bool isPartitioningAccepted { get; set; }

        /// <summary>
        /// Path of the META (.rmf), INI or ISO file.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // Every assignment raises FilePath's change notification, even when the value is
                // unchanged.
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// Whether the files have been copied to the key.
        /// </summary>
        private bool IsBurningCompleted
        {
            // A private flag with no change notification. Only the class itself reads it.
            get { return _isBurningCompleted; }
            set { _isBurningCompleted = value; }
        }

        /// <summary>
        /// Whether the Create button is enabled.
        /// </summary>
        public bool IsCreateUSBEnable
        {
            get { return _isCreateUSBEnable; }
            set
            {
                _isCreateUSBEnable = value;
                OnPropertyChanged("IsCreateUSBEnable");
            }
        }

        /// <summary>
        /// Whether the progress bar of a step is shown.
        /// </summary>
        public bool ISProgressVisible
        {
            get { return _isProgressVisible; }
            set
            {
                _isProgressVisible = value;
                OnPropertyChanged("ISProgressVisible");
            }
        }

        /// <summary>
        /// Whether the copy progress (elapsed and remaining time) is shown.
        /// </summary>
        public bool ISByteProgressVisible
        {
            get { return _isByteProgressVisible; }
            set
            {
                _isByteProgressVisible = value;
                OnPropertyChanged("ISByteProgressVisible");
            }
        }

        /// <summary>
        /// Percent done of the current step.
        /// </summary>
        public int ProgressPercentage
        {
            get { return progressPercentage; }
            set
            {
                progressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }

        /// <summary>
        /// Status of the current step, e.g. "Copying...".
        /// </summary>
        public string ProgressStatus
        {
            get { return _progressStatus; }
            set
            {
                _progressStatus = value;
                OnPropertyChanged("ProgressStatus");
            }
        }

        /// <summary>
        /// Percent done as text, e.g. "40%".
        /// </summary>
        public string StrProgress
        {
            get { return _strProgress; }
            set
            {
                _strProgress = value;
                OnPropertyChanged("StrProgress");
            }
        }

        /// <summary>
        /// Name of the current step, e.g. "Formatting".
        /// </summary>
        public string ProcessText
        {
            get { return _processText; }
            set
            {
                _processText = value;
                OnPropertyChanged("ProcessText");
            }
        }

        /// <summary>
        /// Time spent copying.
        /// </summary>
        public string TimeElapsed
        {
            get { return _timeElapsed; }
            set
            {
                _timeElapsed = value;
                OnPropertyChanged("TimeElapsed");
            }
        }

        /// <summary>
        /// Time the copy still needs.
        /// </summary>
        public string TimeRemaining
        {
            get { return _timeRemaining; }
            set
            {
                _timeRemaining = value;
                OnPropertyChanged("TimeRemaining");
            }
        }

        /// <summary>
        /// Text of the key's validation, e.g. "Verifying ".
        /// </summary>
        public string VerifiedText
        {
            get { return _verifiedText; }
            set
            {
                _verifiedText = value;
                OnPropertyChanged("VerifiedText");
            }
        }

        /// <summary>
        /// Number of files counted on the key (the same as _counter).
        /// </summary>
        public int FileCounter
        {
            get { return _counter; }
            set
            {
                // FileCounter and the _counter field share one value. Code that writes _counter
                // directly, such as the count read in SinglePartitionUSBCopyFiles, raises no
                // FileCounter notification.
                _counter = value;
                OnPropertyChanged("FileCounter");
            }
        }

        /// <summary>
        /// Index of the selected USB key in USBInfo (-1 = none).
        /// </summary>
        public int USBSelectedIndex
        {
            get { return _usbSelectedIndex; }
            set
            {
                // Bound to the list's selection, with -1 as the value for no key.
                _usbSelectedIndex = value;
                OnPropertyChanged("USBSelectedIndex");
            }
        }

        /// <summary>
        /// Visibility of the META choice ("Visible"/"Collapsed"), set by MenuItems.ShowHide.
        /// </summary>
        public string SelectRecoveryVisibility
        {
            get { return _selectRecoveryVisibility; }
            set
            {
                _selectRecoveryVisibility = value;
                OnPropertyChanged("SelectRecoveryVisibility");
            }
        }

        /// <summary>
        /// Visibility of the USB key choice ("Visible"/"Collapsed"), set by MenuItems.ShowHide.
        /// </summary>
        public string SelectUSBVisibility
        {
            get { return _selectUSBVisibility; }
            set
            {
                _selectUSBVisibility = value;
                OnPropertyChanged("SelectUSBVisibility");
            }
        }

        /// <summary>
        /// Visibility of the progress of creating the key ("Visible"/"Collapsed"), set by MenuItems.ShowHide.
        /// </summary>
        public string CreateUSBVisibility
        {
            get { return _createUSBVisibility; }
            set
            {
                _createUSBVisibility = value;
                OnPropertyChanged("CreateUSBVisibility");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Chooses the META file; a valid one moves on to the choice of the USB key.
        /// </summary>
        public RelayCommand BrowseRelayCommand
        {
            get
            {
                // The command is created on first use and cached, so every binding gets the same
                // instance.
                return _browseRelayCommand ?? (_browseRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // The dialog offers only the files that Constants.FileDialogFilter allows.
                        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = Constants.FileDialogFilter };
                        if (dialog.ShowDialog() == true)
                        {
                            FilePath = dialog.FileName;
                            // A file chosen by hand starts as not new. GetRecoveryInfo and
                            // GetINIInfo may set the flag again.
                            IsNewMetaFile = false;
                            ResetStatusProperties();
                            GetRecoveryInfo();
                            // The screen moves on to the key choice only when reading ended with
                            // Constants.ValidMETAFile and a recovery object exists. Otherwise it
                            // stays on the META choice.
                            if (MessageStatus == Constants.ValidMETAFile && objDDM != null)
                            {
                                objMenu.ShowHide(mainVM, Constants.SelectUSBTab);
                                GetUSBDriveList();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("There was error selecting the META file");
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("There was error selecting the META file", ex);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Creates the recovery USB key on the selected USB key.
        /// </summary>
        public RelayCommand CreateRelayCommand
        {
            get
            {
                // Cached like the other commands. Each use starts BurnUSB on the UI thread.
                return _createRelayCommand ?? (_createRelayCommand = new RelayCommand(() => BurnUSB()));
            }
        }

        /// <summary>
        /// Asks whether to close the program.
        /// </summary>
        public RelayCommand ExitRelayCommand
        {
            get
            {
                return _exitRelayCommand ?? (_exitRelayCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // MessageStatus is set to ToolExit before the flyout opens, so the
                        // flyout's Yes button, acting on the page named in RequestPage, knows this
                        // question is about closing.
                        MessageStatus = Constants.ToolExit;
                        mainVM.MessageBoxVM.RequestPage = "BurnUSB";
                        MessageProperties(App.LanguageInfo["ApplicationExitConfirmationHeading"], App.LanguageInfo["ApplicationExitConfirmation"],
                                          string.Empty, Constants.QuestionSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtOnlyNO"]);
                        mainVM.IsMessageFlyoutVisible = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("There was error asking to exit");
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("There was error asking to exit", ex);
                        }
                    }
                }));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// In download mode, reports a step of creating the key to the support site.
        /// </summary>
        /// <param name="step">Step, Constants.Decryptioncomplete (1) to Constants.USBcreationfinished (7).</param>
        /// <param name="detail">Error details.</param>
        /// <param name="status">Status text.</param>
        private void SendProgresstoDDS(int step, string detail, string status)
        {
            // Outside download mode nothing is sent and no log line is written.
            if (!Constants.IsDMT)
            {
                return;
            }
            try
            {
                // The request is placed on the shared global DDM object, which replaces any
                // earlier progress request on it.
                DDM ddm = MainViewModel.GlobalDDMObject;
                ddm.usbProgressRequest = new UsbProgressRequest { ID = Constants.OrderNo, Step = step, Detail = detail, Status = status };
                // A null reply and any exception are only logged, so reporting never stops a step
                // of creating the key.
                if (WebServices.PostUsbProgress(ddm) == null)
                {
                    Logger.Log("Unable to send USB progress to the support site");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to send USB progress to the support site");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to send USB progress to the support site", ex);
                }
            }
        }

        /// <summary>
        /// Brings the first partition back in front (the one Windows mounts), after the steps that went through
        /// the partitions with ChangeActivePartition: rotates by one until the mounted volume has its label.
        /// </summary>
        private void SetActivePartition()
        {
            try
            {
                // The window's selected key is preferred, and the command line's key is the
                // fallback.
                USBDeviceInfo usb = SelectedUSB ?? ConsoleSelectedUSB;
                List<Partition> partitionList = objDDM.Recovery.PartitionList;
                // The first label is compared without spaces and without regard to case. Example:
                // a first label "Recovery Tools" matches a mounted volume labelled
                // "RECOVERYTOOLS".
                string firstLabel = (partitionList[0].Label ?? string.Empty).Replace(" ", string.Empty);
                // The loop rotates at most Count−1 times. It stops as soon as the mounted label
                // matches, and a new DriveInfo reads the label again after each rotation. With a
                // single partition it never rotates.
                for (int i = 1; i < partitionList.Count
                     && !string.Equals(new DriveInfo(usb.DriveLetter).VolumeLabel.Replace(" ", string.Empty), firstLabel, StringComparison.OrdinalIgnoreCase); i++)
                {
                    USBComponentManager.ChangeActivePartition(usb.DriveID, 1, partitionList.Count);
                }
                // After this, the format check of copied files follows the first partition. An
                // empty partition list throws before this line and is only logged.
                currentPartitionFormat = partitionList[0].Format;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to set the active partition");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to set the active partition", ex);
                }
            }
        }

        /// <summary>
        /// Reads the INI file into objDDM; on failure objDDM is null and MessageStatus tells why.
        /// </summary>
        /// <param name="iniPath">Path of the INI file.</param>
        public void GetINIInfo(string iniPath)
        {
            try
            {
                // ParseINI returning null means the file could be read but not parsed.
                objDDM = INIParser.ParseINI(iniPath);
                if (objDDM == null)
                {
                    MessageStatus = Constants.CorruptedINIFile;
                    Logger.Log(Constants.CorruptedINIFile);
                }
                else
                {
                    // A recovery with manual files counts as a new META file. The expected image
                    // names are taken from the recovery's file list.
                    IsNewMetaFile = objDDM.Recovery.ManualFileList.Count > 0;
                    IsoFileNamesList = objDDM.Recovery.FileList.Select(x => x.Name).ToList();
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only a missing file is caught here. Other exceptions from ParseINI reach the
                // caller, and objDDM keeps its previous value in that case.
                objDDM = null;
                MessageStatus = Constants.ININotFound;
                Logger.Log(Constants.ININotFound);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException(Constants.ININotFound, ex);
                }
            }
        }

        /// <summary>
        /// Size the selected USB key has left after the given partitions.
        /// </summary>
        /// <param name="usedMB">MB taken by the other partitions.</param>
        /// <returns>The MB left on the key.</returns>
        private int GetZeroPartitionsize(int usedMB)
        {
            int freeMB = 0;
            try
            {
                // The window's key is preferred, and the command line's key is the fallback, as in
                // SetActivePartition.
                USBDeviceInfo usb = SelectedUSB ?? ConsoleSelectedUSB;
                double usbSize;
                double.TryParse(usb.USBSize, out usbSize);
                // The key's size is in GB as text, and an unparsable size counts as 0 GB. Example:
                // "14.5" with 4096 MB used gives 14848−4096 = 10752 MB.
                freeMB = Convert.ToInt32(Math.Floor(usbSize * 1024)) - usedMB;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to get the free size of the USB key");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to get the free size of the USB key", ex);
                }
            }
            // An exception returns 0, which a partition then receives as its size.
            return freeMB;
        }

        /// <summary>
        /// Writes Constants.SectorValue at sector Constants.Sector of the selected USB key.
        /// </summary>
        private void WriteValuetoSector()
        {
            try
            {
                // One 512-byte sector. Only the first bytes carry the value, and the rest stays
                // zero.
                byte[] sectorBuffer = new byte[512];
                // BitConverter writes the value in the machine's byte order.
                BitConverter.GetBytes(Constants.SectorValue).CopyTo(sectorBuffer, 0);
                // Here a nonzero result means failure, the opposite of SetPartitions, where 0 is
                // failure. Either way the outcome is only logged, and the caller goes on.
                if (USBComponentManager.WriteToDisk(sectorBuffer, Constants.Sector, sectorBuffer.Length, SelectedUSB.DriveID) != 0)
                {
                    Logger.Log("Unable to write the sector value to the USB key");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to write the sector value to the USB key");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to write the sector value to the USB key", ex);
                }
            }
        }

        /// <summary>
        /// Checks a recovery file as the validation of the recovery files does: against its SHA-256 (CheckSHA, when it
        /// has Constants.SHA256Length), else its MD5 (ISOLevelMD5 of Constants.MD5Length), else its CRC (ISOLevelMD5 as
        /// 4 hex digits).
        /// </summary>
        /// <param name="file">The recovery file.</param>
        /// <param name="isFinalFile">true: the file beside the META file (drivePath), before it is copied;
        /// false: the temporary file (.ddttmp) just downloaded to Constants.DownloadLocation.</param>
        /// <returns>true when the file exists and its hash matches.</returns>
        private bool ValidateDownloadedFile(Model.File file, bool isFinalFile)
        {
            bool isValid = false;
            try
            {
                // A final file is looked for beside the META file. A downloaded one is the name
                // plus Constants.tmpfileext in the download folder.
                string path = isFinalFile
                    ? Path.Combine(drivePath, file.Name)
                    : Path.Combine(Constants.DownloadLocation, file.Name) + Constants.tmpfileext;
                if (File.Exists(path))
                {
                    // The strongest hash present wins: a SHA-256 of the right length first, then
                    // an MD5 of the right length. Anything else in ISOLevelMD5 is treated as a
                    // CRC.
                    if (file.CheckSHA != null && file.CheckSHA.Length == Constants.SHA256Length)
                    {
                        isValid = string.Equals(sha256.sha256_hash(path), file.CheckSHA, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (file.ISOLevelMD5 != null && file.ISOLevelMD5.Length == Constants.MD5Length)
                    {
                        isValid = string.Equals(md5Cyrpto.GetFileMD5Hash(path), file.ISOLevelMD5, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // All comparisons ignore case, so upper- and lower-case hex digits both
                        // match.
                        isValid = string.Equals(md5Cyrpto.GenerateCRCHash(path), file.ISOLevelMD5, StringComparison.OrdinalIgnoreCase);
                    }
                }
                if (!isValid)
                {
                    Logger.Log("Recovery file " + file.Name + " could not be validated");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Recovery file " + file.Name + " could not be validated");
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Recovery file " + file.Name + " could not be validated", ex);
                }
            }
            // A missing file, a mismatch and an exception all return false.
            return isValid;
        }

        /// <summary>
        /// Asks the support site for a fresh download address of a file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The file's Name, CopyPath and new Source; null when the site gives none.</returns>
        private Model.File RegenerateURL(Model.File file)
        {
            Model.File regenerated = null;
            try
            {
                DDM ddm = MainViewModel.GlobalDDMObject;
                ddm.regenerateUrlRequest = new RegenerateUrlRequest { ID = Constants.OrderNo, FileName = file.Name };
                string response = WebServices.PostRegenerateURL(ddm);
                // A null reply from the service skips deserialization and counts as failure.
                DDM answer = response == null ? null : Serializer.Deserialize<DDM>(response);
                // Only code 0 is success. Any other code, a missing response object or a failed
                // call returns null.
                if (answer != null && answer.RegenerateUrlResponse != null && answer.RegenerateUrlResponse.Code == 0)
                {
                    // The new File carries only Name, CopyPath and the new Source. Other fields of
                    // the original, such as its hashes, are not copied.
                    regenerated = new Model.File { Name = file.Name, CopyPath = file.CopyPath, Source = answer.RegenerateUrlResponse.Source };
                    Logger.Log("Download URL regenerated for " + file.Name);
                }
                else
                {
                    Logger.Log("Unable to regenerate the download URL of " + file.Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to regenerate the download URL of " + file.Name);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to regenerate the download URL of " + file.Name, ex);
                }
            }
            return regenerated;
        }

        /// <summary>
        /// Gives a downloaded temporary file its final name, replacing an older file.
        /// </summary>
        /// <param name="destinationPath">Final path.</param>
        /// <param name="tempPath">Path of the temporary (.ddttmp) file.</param>
        /// <returns>true when the file was renamed.</returns>
        private bool RenameTempFile(string destinationPath, string tempPath)
        {
            try
            {
                // A missing temporary file returns false without touching the destination.
                if (File.Exists(tempPath))
                {
                    if (File.Exists(destinationPath))
                    {
                        // The old file is deleted first, because File.Move throws when the
                        // destination already exists.
                        File.Delete(destinationPath);
                    }
                    File.Move(tempPath, destinationPath);
                    return true;
                }
                Logger.Log("Temporary file not found: " + tempPath);
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to rename the temporary file " + tempPath);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to rename the temporary file " + tempPath, ex);
                }
            }
            // Both a missing temporary file and a failed delete or move end here with false.
            return false;
        }

        /// <summary>
        /// Starts the timer that keeps TimeElapsed and TimeRemaining while the files are copied.
        /// </summary>
        /// <param name="maxBytes">Bytes to copy.</param>
        private void ElapsedTime(long maxBytes)
        {
            // Only the timer starts here. The elapsed time comes from stopWatch in whatever state
            // it is in.
            this.maxBytes = maxBytes;
            timer.Start();
        }

        /// <summary>
        /// Timer tick: elapsed time from the stopwatch, remaining time from the bytes copied so far
        /// (the first estimate until a byte is copied); stops when all bytes are copied.
        /// </summary>
        private void UpdateElapsedTime(object sender, EventArgs e)
        {
            // Hours, minutes and seconds are taken from the stopwatch as components and shown as
            // hh:mm:ss.
            timeSpanElapsed = stopWatch.Elapsed;
            TimeElapsed = App.LanguageInfo["txtElapsed"] + string.Format("{0:00}:{1:00}:{2:00}", timeSpanElapsed.Hours, timeSpanElapsed.Minutes, timeSpanElapsed.Seconds);
            // After the first byte, the remaining time scales the elapsed time by bytes left over
            // bytes read. Example: 60 s elapsed with 1 GB of 4 GB copied gives 60×3/1 = 180 s.
            // Before that, it is the first estimate minus the elapsed time.
            double seconds = totalBytesRead > 0
                ? timeSpanElapsed.TotalSeconds * (maxBytes - totalBytesRead) / totalBytesRead
                : (estimatedCopyTime - timeSpanElapsed).TotalSeconds;
            // Negative estimates are shown as zero, and the seconds are rounded before formatting,
            // so 180 s is shown as "00:03:00".
            TimeRemaining = App.LanguageInfo["txtRemaining"] + TimeSpan.FromSeconds(Math.Max(0, Math.Round(seconds))).ToString();
            // The timer and stopwatch stop only when a nonzero total has been reached. With
            // maxBytes 0 they keep running.
            if (maxBytes > 0 && totalBytesRead >= maxBytes)
            {
                timer.Stop();
                stopWatch.Stop();
            }
        }

        /// <summary>
        /// Brings a window to the front (user32).
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion
    }
}
