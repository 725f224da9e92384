/*
 * Checks recovery-image files against hashes in a META or LST description, on the selected USB key
 * or beside a META file, inside a BackgroundWorker job. A counting pass sets the file total in
 * _counter. A hashing pass then walks each partition's manual files and listed files, choosing
 * SHA-256, MD5 or zero-padded hex CRC by the stored value's length. Unaccepted mismatches, absent
 * files and caught read errors become Invalid or Missing records in DistinctLSTList, and progress
 * goes to ReportProgress or the console. Without a new META file, LST files are loaded and
 * ValidateUSBFiles walks the key.
 */
using DiscUtils.Iso9660;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using System.Management;
using System.Windows.Threading;
using SevenZip;
using System.Windows;
using DiscUtils;

using System.Reflection;
using System.Xml.Linq;
using System.Windows.Controls;
using USBRecoveryCreator.UI.Flyout;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// Class binds Burn USB data to View in MVVM pattern
    /// </summary>
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Runs on the worker's thread, so it changes no UI element directly: every failure box is
        /// queued through Application.Current.Dispatcher. Three switches steer it. isCommandline
        /// picks console output over ReportProgress and drops several cancellation checks.
        /// IsMETAFileValidation reads files from the META file's folder instead of the USB root.
        /// IsNewMetaFile picks the inline hash walk over the LST-based ValidateUSBFiles path. The
        /// outcome is left in shared state: DistinctLSTList holds failures,
        /// IsUSBValidationCompleted and MessageStatus give the result, and e.Cancel is set on
        /// cancellation when e is supplied.
        /// </summary>
        private void ValidateUSBKeyorMETAFileForMD5orCRC(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // The outer handlers turn a FileNotFoundException into the ISO-not-found status and
            // any other exception into the corrupted-LST status. The finally block hides the
            // progress bar, so the early returns for an unplugged key or a missing active
            // partition also leave ISProgressVisible false.
            try
            {
                // Every file path below is built from this root, so its form decides how Copypath,
                // CopyPath and Name are joined to it.
                string sourceRootPath;
                if (IsMETAFileValidation)
                {
                    // For META validation the root is the folder holding FilePath, cut at the last
                    // backslash with no trailing separator. Example: C:\img\rec.meta gives C:\img.
                    // A FilePath with no backslash makes LastIndexOf return -1 and Substring throw
                    // ArgumentOutOfRangeException, which the generic handler reports as a
                    // corrupted LST file.
                    sourceRootPath = FilePath.Substring(0, FilePath.LastIndexOf('\\'));
                }
                else
                {
                    // For USB validation the root is the drive letter string as SelectedUSB holds
                    // it. Manual-file and single-file paths append Copypath or CopyPath straight
                    // after it with no separator, while content-item paths insert a backslash
                    // first.
                    sourceRootPath = SelectedUSB.DriveLetter;
                }
                // Only a command-line run against a USB key re-reads the console-selected drive
                // before any work starts. META validation skips this, because it reads files from
                // the META file's folder rather than from the key.
                if (isCommandline == true && IsMETAFileValidation == false)
                {
                    USBDeviceInfo consoleDevice = new USBDeviceInfo(ConsoleSelectedUSB.DriveLetter);
                    // GetDiskInformation reports through MessageStatus rather than through a
                    // return value, so the status is tested right after the call.
                    GetDiskInformation(consoleDevice);
                    // A detection error and an unplug both end as USBUnplugged, so a caller checks
                    // one status. The return comes before any counter, timer or list is touched.
                    if (MessageStatus == Constants.DriveDetectionError || MessageStatus == Constants.USBUnplugged)
                    {
                        MessageStatus = Constants.USBUnplugged;
                        return;
                    }
                    // Counts the active partitions on SelectedUSB's drive. Zero ends the run with
                    // NoActivePartition and clears isPartitioningCompleted, again before any
                    // hashing.
                    int activePartitionCount = USBComponentManager.IsAnyPartitionActive(SelectedUSB.DriveID);
                    if (activePartitionCount == 0)
                    {
                        isPartitioningCompleted = false;
                        MessageStatus = Constants.NoActivePartition;
                        return;
                    }
                }

                // Clears the time labels and the byte counters so the display does not carry
                // figures from a previous run. Progress in this method is counted in files through
                // loopCounter, not in bytes.
                TimeElapsed = string.Empty;
                TimeRemaining = string.Empty;
                totalBytesRead = 0;
                maxBytes = 0;

                // Stops the shared timer and stopwatch if they are still running. Nothing in this
                // method starts them again, so the time labels stay empty during validation.
                if (timer.IsEnabled == true)
                {
                    timer.Stop();
                }

                if (stopWatch.IsRunning == true)
                {
                    stopWatch.Stop();
                }

                // IsNewMetaFile selects the inline walk over the file lists in objDDM.Recovery.
                // Otherwise LST files are read from FilePath's folder and ValidateUSBFiles does
                // the checking.
                if (IsNewMetaFile == true)
                {
                    // Called once, ahead of both partition passes and so ahead of every
                    // ValidateDuplicateEntry call in this branch.
                    GetDuplicateFileList();

                    // Collects the value of _counter after each partition of the counting pass,
                    // one boxed entry per partition.
                    ArrayList partitionFileCounts = new ArrayList();

                    // loopCounter counts processed entries across all partitions, and loopCounter
                    // times percentPerFile is the reported percentage. It is zeroed once here, not
                    // per partition, so progress keeps rising from one partition to the next.
                    loopCounter = 0;
                    // Counting pass: it fixes the total in _counter before any hashing, because
                    // percentPerFile divides by it. With more than one partition, the active
                    // partition is switched after each pass, so each count runs against whichever
                    // partition is active at that moment.
                    for (int i = 0; i < objDDM.Recovery.PartitionList.Count; i++)
                    {
                        // In GUI mode a pending cancellation stops the counting pass, resets the
                        // status properties and records the cancel on e when e is given.
                        // Command-line runs do not check here and carry on counting.
                        if (isCommandline == false)
                        {
                            if (worker.CancellationPending)
                            {
                                if (e != null)
                                    e.Cancel = true;

                                ResetStatusProperties();
                                break;
                            }
                        }

                        if (IsMETAFileValidation)
                        {
                            // For META validation the total comes straight from the description,
                            // manual files plus listed files. It is assigned, not added, so it
                            // does not grow with the partition count. Example: 30 listed files and
                            // 4 manual files give _counter = 34 whether there are one or three
                            // partitions.
                            _counter = objDDM.Recovery.FileList.Count + objDDM.Recovery.ManualFileList.Count;
                        }
                        else
                        {
                            // For a USB key the drive is searched instead. Whatever value _counter
                            // holds after this call is what gets recorded and later divided into
                            // 100.
                            DirSearch(SelectedUSB.DriveLetter, false);
                            currentPartitionIndex = i;
                        }

                        partitionFileCounts.Add(_counter);
                        // When the image has several partitions, the switch is made after every
                        // pass, the last one included. The hashing pass does the same, and
                        // SetActivePartition is called once after both branches under the same
                        // condition.
                        if (objDDM.Recovery.PartitionList.Count > 1)
                            USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                    }

                    // A total of zero leaves only a status message. The hashing pass is skipped
                    // and percentPerFile is not recomputed, so no division by zero takes place.
                    if (_counter == 0)
                    {
                        MessageStatus = "Selected USB key is empty.";
                    }
                    else
                    {
                        // Each processed entry is worth this share of 100. Example: _counter = 8
                        // gives 12.5, so with loopCounter at 3 the report is Convert.ToInt32(37.5)
                        // = 38, since Convert.ToInt32 rounds halves to the nearest even number.
                        percentPerFile = 100.0 / _counter;

                        // Hashing pass: for each partition, manual files are checked first and
                        // then the regular file list, each filtered to entries whose Partition
                        // equals the current partition's ID. A break inside a file loop leaves
                        // only that loop, so the partition loop needs its own cancellation check.
                        for (int i = 0; i < objDDM.Recovery.PartitionList.Count; i++)
                        {
                            // GUI-only check at partition level. After a file loop has broken out
                            // on cancellation, this check keeps later partitions from starting.
                            if (isCommandline == false)
                            {
                                if (worker.CancellationPending)
                                {
                                    if (e != null)
                                        e.Cancel = true;

                                    ResetStatusProperties();
                                    break;
                                }
                            }

                            currentPartitionIndex = i;

                            // Work runs only while _counter is non-zero and the key is still
                            // plugged in. If IsUSBUnPlugged is true, the else branch near the end
                            // of this loop clears the time labels and ends the partition loop.
                            if (_counter != 0)
                            {
                                if (IsUSBUnPlugged == false)
                                {
                                    // The progress bar becomes visible here, and the finally block
                                    // at the end of the method hides it again.
                                    ISProgressVisible = true;
                                    // Both lists come from the parsed description in objDDM. The
                                    // same lists are scanned on every partition pass and filtered
                                    // by Partition, so each entry is handled once for each
                                    // partition whose ID it matches.
                                    List<USBRecoveryCreator.Model.File> fileList = objDDM.Recovery.FileList;
                                    List<ManualFile> manualFileList = objDDM.Recovery.ManualFileList;

                                    // Manual-file loop. loopCounter advances for every entry,
                                    // including entries that belong to other partitions, so
                                    // progress counts list positions rather than only the files
                                    // hashed here. Example: 4 manual files and 2 partitions
                                    // advance loopCounter by 8 in this loop.
                                    for (int j = 0; j < manualFileList.Count; j++)
                                    {
                                        // Stops the counter from growing once ProgressPercentage
                                        // has reached 100.
                                        if (ProgressPercentage < 100)
                                        {
                                            loopCounter++;
                                        }
                                        // A cancellation here breaks only the manual-file loop.
                                        // The regular file loop that follows checks
                                        // CancellationPending before its first entry, in both
                                        // modes.
                                        if (isCommandline == false)
                                        {
                                            if (worker.CancellationPending)
                                            {
                                                if (e != null)
                                                    e.Cancel = true;

                                                ResetStatusProperties();
                                                break;
                                            }
                                        }

                                        // Only entries assigned to the partition being processed
                                        // are checked. The others have already advanced
                                        // loopCounter and are otherwise left alone.
                                        if (objDDM.Recovery.PartitionList[i].ID == manualFileList[j].Partition)
                                        {
                                            // relativeFilePath is the key used for LST records and
                                            // for ValidateDuplicateEntry. tempFilePath is the file
                                            // that is actually hashed.
                                            string relativeFilePath = string.Empty;

                                            string tempFilePath = string.Empty;

                                            // For META validation the file to hash is produced by
                                            // CreateTempFile from the entry and the META file's
                                            // folder, and the key is the bare Name.
                                            if (IsMETAFileValidation)
                                            {
                                                tempFilePath = CreateTempFile(manualFileList[j], sourceRootPath);
                                                relativeFilePath = manualFileList[j].Name;
                                            }
                                            else
                                            {
                                                // For a USB key the file is read in place at root +
                                                // Copypath + backslash + Name, and the key is
                                                // Copypath + backslash + Name. No separator is added
                                                // between the root and Copypath.
                                                relativeFilePath = manualFileList[j].Copypath + "\\" + manualFileList[j].Name;
                                                tempFilePath = sourceRootPath + manualFileList[j].Copypath +
                                                               "\\" + manualFileList[j].Name;
                                            }

                                            // A file that is not there is recorded as Missing at
                                            // the end of this block, before any hash is computed.
                                            if (System.IO.File.Exists(tempFilePath))
                                            {
                                                // GUI branch for manual files. Here a CheckSha value
                                                // is required. An empty one, or one whose length is
                                                // not Constants.SHA256Length, is reported as a
                                                // corrupted META file rather than as a failed file.
                                                if (!isCommandline)
                                                {
                                                    if (manualFileList[j].CheckSha != null && manualFileList[j].CheckSha != string.Empty)
                                                    {
                                                        // SHA-256 is used only when the stored value has
                                                        // exactly SHA256Length characters. The comparison
                                                        // below is an ordinal, case-sensitive string match,
                                                        // so the stored hash must use the same letter case
                                                        // that sha256_hash returns.
                                                        if (manualFileList[j].CheckSha.Length == Constants.SHA256Length)
                                                        {
                                                            string fileHashValue = sha256.sha256_hash(tempFilePath);
                                                            // fileName is a shared field that the queued error
                                                            // delegates read later, so it tracks the most
                                                            // recently hashed file.
                                                            fileName = tempFilePath;
                                                            if (fileHashValue == manualFileList[j].CheckSha)
                                                            {
                                                                if (!isCommandline)
                                                                {
                                                                    // ReportProgress throws InvalidOperationException
                                                                    // when WorkerReportsProgress is false, so that flag
                                                                    // is tested first. With the flag off, a match
                                                                    // reports nothing.
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        // The pause runs on the worker thread, so the UI
                                                                        // stays responsive while validation slows. At 500 ms
                                                                        // per matched file, 120 manual files add at least a
                                                                        // minute.
                                                                        Thread.Sleep(500);
                                                                        // Convert.ToInt32 rounds the double. Example:
                                                                        // percentPerFile = 100/6, about 16.67, with
                                                                        // loopCounter = 4 gives 66.67, reported as 67.
                                                                        worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                    // The leading carriage return moves the cursor back
                                                                    // to the start of the line, so each figure
                                                                    // overwrites the last one. The trailing spaces blank
                                                                    // out any characters left by a slightly longer
                                                                    // earlier line.
                                                                    Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //Check if this is already detected as duplicate
                                                                if (ValidateDuplicateEntry(relativeFilePath, sourceRootPath))
                                                                {
                                                                    // When ValidateDuplicateEntry accepts the mismatch,
                                                                    // this report uses VerifiedNumber times
                                                                    // percentPerFile rather than loopCounter. The
                                                                    // continue that follows skips the Invalid record.
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        Thread.Sleep(500);
                                                                        worker.ReportProgress(Convert.ToInt32(VerifiedNumber * percentPerFile));
                                                                    }
                                                                    continue;
                                                                }

                                                                // Logs the expected CheckSha and the computed hash
                                                                // together with Constants.OrderNo, so the mismatch
                                                                // can be traced in the log.
                                                                Logger.Log("SHA-2/MD5 Value for " + Constants.OrderNo +
                                                                        " is " + manualFileList[j].CheckSha + " for " + manualFileList[j].Name +
                                                                           ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                // Adds at most one Invalid record per CopyPath, so a
                                                                // second mismatch with the same relative path is not
                                                                // recorded twice. Records added elsewhere without a
                                                                // CopyPath never match this test.
                                                                if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                {
                                                                    // The record keeps the entry's ISOLevelMD5 as
                                                                    // FileLevelMD5, so the stored expected value travels
                                                                    // with the failure.
                                                                    DistinctLSTList.Add(new LST
                                                                    {
                                                                        Name = relativeFilePath,
                                                                        CopyPath = relativeFilePath,
                                                                        FileLevelMD5 = manualFileList[j].ISOLevelMD5,
                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                    });
                                                                }
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A stored SHA of the wrong length makes the
                                                            // description unusable. The status is set, e is
                                                            // flagged cancelled and a message is queued to the
                                                            // UI. This branch has no break, so the loop moves to
                                                            // the next entry, where the GUI cancellation check
                                                            // stops it.
                                                            MessageStatus =
                                                                Constants.CorruptedMETAFile;

                                                            if (e != null)
                                                                e.Cancel = true;

                                                            // CancelAsync only requests cancellation; the loops
                                                            // react through CancellationPending. If
                                                            // WorkerSupportsCancellation is false it throws
                                                            // InvalidOperationException, which lands in the
                                                            // generic handler at the end.
                                                            worker.CancelAsync();

                                                            #region Error Messages

                                                            // BeginInvoke queues the delegate to the UI thread
                                                            // and returns at once. The delegate runs later and
                                                            // reads the fileName field as it stands then, which
                                                            // need not be the file being handled when the
                                                            // message was queued.
                                                            Application.Current.Dispatcher.BeginInvoke(
                                                                DispatcherPriority.Normal,
                                                                (Action)delegate ()
                                                                {
                                                                    // Shows the failure box titled by USBKeyHeading,
                                                                    // with InvalidMETAFile text formatted with fileName,
                                                                    // a cross symbol, the failure background brush and
                                                                    // an Exit button.
                                                                    MessageProperties(
                                                                       App.LanguageInfo["USBKeyHeading"],
                                                                       string.Format(App.LanguageInfo["InvalidMETAFile"],
                                                                       fileName),
                                                                        "",
                                                                        Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                        false, true, "", App.LanguageInfo["txtExit"]);

                                                                    SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery META file could not be validated. Please try another file.",
                                                                       fileName), "USB creation finished");

                                                                    Logger.Log(string.Format("Recovery META file could not be validated. Please try another file.",
                                                                       fileName));

                                                                    // Re-enables USB creation and swaps the loader for
                                                                    // the message flyout, leaving the screen ready for
                                                                    // another attempt.
                                                                    IsCreateUSBEnable = true;
                                                                    mainVM.IsLoaderVisible = "Hidden";
                                                                    mainVM.IsMessageFlyoutVisible = true;
                                                                });

                                                            #endregion
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (isCommandline)
                                                            continue;

                                                        // In GUI mode a manual entry with an empty CheckSha
                                                        // takes this path and is reported as a corrupted
                                                        // META file, with the same queued message as the
                                                        // wrong-length case.
                                                        MessageStatus = Constants.CorruptedMETAFile;

                                                        if (e != null)
                                                            e.Cancel = true;

                                                        worker.CancelAsync();

                                                        #region Error Messages

                                                        Application.Current.Dispatcher.BeginInvoke(
                                                            DispatcherPriority.Normal,
                                                            (Action)delegate ()
                                                            {
                                                                MessageProperties(
                                                                   App.LanguageInfo["USBKeyHeading"],
                                                                   string.Format(App.LanguageInfo["InvalidMETAFile"],
                                                                   fileName),
                                                                    "",
                                                                    Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                    false, true, "", App.LanguageInfo["txtExit"]);

                                                                SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery META file could not be validated. Please try another file.",
                                                                   fileName), "USB creation finished");

                                                                Logger.Log(string.Format("Recovery META file could not be validated. Please try another file.",
                                                                   fileName));

                                                                IsCreateUSBEnable = true;
                                                                mainVM.IsLoaderVisible = "Hidden";
                                                                mainVM.IsMessageFlyoutVisible = true;
                                                            });

                                                        #endregion
                                                        // break leaves only the manual-file loop. The
                                                        // regular file loop below still starts, and its
                                                        // opening CancellationPending check halts it when
                                                        // cancellation was accepted.
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Command-line branch for manual files. Unlike the
                                                    // GUI branch, an empty CheckSha falls back to MD5 or
                                                    // CRC taken from ISOLevelMD5, and progress is
                                                    // written to the console.
                                                    if (manualFileList[j].CheckSha != null &&
                                                        manualFileList[j].CheckSha != string.Empty)
                                                    {
                                                        // Same SHA-256 length gate as in GUI mode. Here a
                                                        // CheckSha of any other length leads to the continue
                                                        // below and leaves the entry unrecorded.
                                                        if (manualFileList[j].CheckSha.Length == Constants.SHA256Length)
                                                        {
                                                            string fileHashValue = sha256.sha256_hash(tempFilePath);
                                                            // fileName is updated only once a hash has been
                                                            // computed, so an absent file keeps the previous
                                                            // value.
                                                            fileName = tempFilePath;

                                                            // A match sets ProgressPercentage directly and
                                                            // rewrites the console line, since ReportProgress is
                                                            // not used in command-line runs.
                                                            if (fileHashValue == manualFileList[j].CheckSha)
                                                            {
                                                                if (!isCommandline)
                                                                {
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        Thread.Sleep(500);
                                                                        worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                    Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // For a USB key a mismatch can still be accepted by
                                                                // ValidateDuplicateEntry. For META validation it is
                                                                // recorded as Invalid straight away, in the else
                                                                // branch below.
                                                                if (!IsMETAFileValidation)
                                                                {
                                                                    // User tries to generate lst/metafile and burn it without validation.
                                                                    if (ValidateDuplicateEntry(relativeFilePath, sourceRootPath))
                                                                    {
                                                                        // An accepted duplicate counts as progress at the
                                                                        // current loopCounter, and continue skips the
                                                                        // failure record.
                                                                        if (!isCommandline)
                                                                        {
                                                                            if (worker.WorkerReportsProgress)
                                                                            {
                                                                                Thread.Sleep(500);
                                                                                worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                            Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                        }
                                                                        continue;
                                                                    }

                                                                    Logger.Log("SHA-2/MD5 Value for " + Constants.OrderNo +
                                                                               " is " + manualFileList[j].ISOLevelMD5 + " for " + manualFileList[j].Name +
                                                                               ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                    // Records the failure once per relative path and
                                                                    // keeps ISOLevelMD5 as the expected value.
                                                                    if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                    {
                                                                        DistinctLSTList.Add(new LST
                                                                        {
                                                                            Name = relativeFilePath,
                                                                            CopyPath = relativeFilePath,
                                                                            FileLevelMD5 = manualFileList[j].ISOLevelMD5,
                                                                            IsFileLevelMD5Valid = "Invalid"
                                                                        });
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // In META validation the key is rebuilt as Copypath
                                                                    // + backslash + Name, so the record names the file's
                                                                    // place on the key rather than the bare Name used
                                                                    // for the temp file. No check is made for an earlier
                                                                    // record with the same name.
                                                                    relativeFilePath = manualFileList[j].Copypath + "\\" + manualFileList[j].Name;
                                                                    DistinctLSTList.Add(new LST
                                                                    {
                                                                        Name = relativeFilePath,
                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                    });
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With the command-line flag set, this continue is
                                                            // taken, so a CheckSha of the wrong length skips the
                                                            // entry and records nothing.
                                                            if (isCommandline)
                                                                continue;

                                                            MessageStatus = Constants.CorruptedMETAFile;

                                                            if (e != null)
                                                                e.Cancel = true;

                                                            worker.CancelAsync();

                                                            #region Error Messages

                                                            Application.Current.Dispatcher.BeginInvoke(
                                                                DispatcherPriority.Normal,
                                                                (Action)delegate ()
                                                                {
                                                                    MessageProperties(
                                                                       App.LanguageInfo["USBKeyHeading"],
                                                                       string.Format(App.LanguageInfo["InvalidMETAFile"],
                                                                       fileName),
                                                                        "",
                                                                        Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                        false, true, "", App.LanguageInfo["txtExit"]);

                                                                    SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery META file could not be validated. Please try another file.",
                                                                       fileName), "USB creation finished");

                                                                    Logger.Log(string.Format("Recovery META file could not be validated. Please try another file.",
                                                                       fileName));

                                                                    IsCreateUSBEnable = true;
                                                                    mainVM.IsLoaderVisible = "Hidden";
                                                                    mainVM.IsMessageFlyoutVisible = true;
                                                                });

                                                            #endregion
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no CheckSha, the algorithm follows the length
                                                        // of ISOLevelMD5: exactly MD5Length characters means
                                                        // MD5, and any other length means CRC. A null
                                                        // ISOLevelMD5 throws here and ends the run in the
                                                        // generic handler as a corrupted LST.
                                                        if (manualFileList[j].ISOLevelMD5.Length == Constants.MD5Length)
                                                        {
                                                            // GetFileMD5Hash returns a string that is compared
                                                            // ordinally with ISOLevelMD5, so letter case must
                                                            // agree.
                                                            string fileHashValue = md5Cyrpto.GetFileMD5Hash(tempFilePath);
                                                            fileName = tempFilePath;

                                                            if (fileHashValue == manualFileList[j].ISOLevelMD5)
                                                            {
                                                                if (!isCommandline)
                                                                {
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        Thread.Sleep(500);
                                                                        worker.ReportProgress(
                                                                            Convert.ToInt32(loopCounter * percentPerFile));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                    Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // For a USB key a pending cancellation ends the
                                                                // manual-file loop before the duplicate check, even
                                                                // though this is a command-line branch. META
                                                                // validation records the mismatch directly.
                                                                if (!IsMETAFileValidation)
                                                                {
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }
                                                                    // User tries to generate lst/metafile and burn it without validation.
                                                                    if (ValidateDuplicateEntry(relativeFilePath, sourceRootPath))
                                                                    {
                                                                        if (!isCommandline)
                                                                        {
                                                                            if (worker.WorkerReportsProgress)
                                                                            {
                                                                                Thread.Sleep(500);
                                                                                worker.ReportProgress(
                                                                                    Convert.ToInt32(loopCounter * percentPerFile));
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                            Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The failure is logged first and then recorded once
                                                                        // per relative path, with ISOLevelMD5 kept as the
                                                                        // expected value.
                                                                        Logger.Log("SHA-2/MD5 Value for " + Constants.OrderNo +
                                                                               " is " + manualFileList[j].ISOLevelMD5 + " for " + manualFileList[j].Name +
                                                                               ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                        if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                        {
                                                                            DistinctLSTList.Add(new LST
                                                                            {
                                                                                Name = relativeFilePath,
                                                                                CopyPath = relativeFilePath,
                                                                                FileLevelMD5 = manualFileList[j].ISOLevelMD5,
                                                                                IsFileLevelMD5Valid = "Invalid"
                                                                            });
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // As in the SHA case, META validation records the
                                                                    // name only, with no expected value and no check for
                                                                    // an earlier record.
                                                                    relativeFilePath = manualFileList[j].Copypath + "\\" + manualFileList[j].Name;
                                                                    DistinctLSTList.Add(new LST
                                                                    {
                                                                        Name = relativeFilePath,
                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                    });
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // CRC fallback, wrapped so that a failure to read
                                                            // one manual file records that file as Invalid
                                                            // instead of ending the run.
                                                            try
                                                            {
                                                                // GenerateFileInformation returns the checksum as a
                                                                // ulong. It is formatted as upper-case hex and
                                                                // left-padded with zeros to CRCLength. Example:
                                                                // 0x3F1A with a CRCLength of 8 gives 00003F1A. A
                                                                // stored value in lower case, or without the leading
                                                                // zeros, never matches.
                                                                ulong fileHashValue = USBComponentManager.GenerateFileInformation(tempFilePath, false);
                                                                string hexfileHashValue = fileHashValue.ToString("X");
                                                                hexfileHashValue = hexfileHashValue.PadLeft(Constants.CRCLength, '0');
                                                                // The CRC text is compared with ISOLevelMD5, the
                                                                // same field that carries the MD5 in the branch
                                                                // above. The length test alone decides how that
                                                                // field is read.
                                                                if (hexfileHashValue == manualFileList[j].ISOLevelMD5)
                                                                {
                                                                    if (!isCommandline)
                                                                    {
                                                                        if (worker.WorkerReportsProgress)
                                                                        {
                                                                            Thread.Sleep(500);
                                                                            worker.ReportProgress(
                                                                                Convert.ToInt32(loopCounter * percentPerFile));
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                        Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                    }
                                                                }
                                                                else if (!IsMETAFileValidation)
                                                                {
                                                                    // A mismatch on a USB key checks cancellation first,
                                                                    // then ValidateDuplicateEntry, and only then logs
                                                                    // the file and records it once per path.
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }
                                                                    // User tries to generate lst/metafile and burn it without validation.
                                                                    if (ValidateDuplicateEntry(relativeFilePath, sourceRootPath))
                                                                    {
                                                                        if (!isCommandline)
                                                                        {
                                                                            if (worker.WorkerReportsProgress)
                                                                            {
                                                                                Thread.Sleep(500);
                                                                                worker.ReportProgress(
                                                                                    Convert.ToInt32(loopCounter * percentPerFile));
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                            Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The log shows the stored text and the raw ulong
                                                                        // checksum in decimal, not the padded hex text that
                                                                        // was compared.
                                                                        Logger.Log("SHA-2/MD5 Value for " + Constants.OrderNo +
                                                                        " is " + manualFileList[j].ISOLevelMD5 + " for " + manualFileList[j].Name +
                                                                        ". The generated SHA-2/MD5 value is " + fileHashValue);
                                                                        if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                        {
                                                                            DistinctLSTList.Add(new LST
                                                                            {
                                                                                Name = relativeFilePath,
                                                                                CopyPath = relativeFilePath,
                                                                                FileLevelMD5 = manualFileList[j].ISOLevelMD5,
                                                                                IsFileLevelMD5Valid = "Invalid"
                                                                            });
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    relativeFilePath = manualFileList[j].Copypath + "\\" + manualFileList[j].Name;
                                                                    DistinctLSTList.Add(new LST
                                                                    {
                                                                        Name = relativeFilePath,
                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                    });
                                                                }
                                                            }
                                                            catch (Exception er)
                                                            {
                                                                // The full exception is written only when extensive
                                                                // logging is on. The short line below is written in
                                                                // every case.
                                                                if (Constants.IsExtensiveLog)
                                                                {
                                                                    Logger.LogException("There was an exception while generating CRC/MD5",
                                                                        er);
                                                                }
                                                                Logger.Log("There was an exception while generating CRC/MD5");
                                                                // The record carries only the name. relativeFilePath
                                                                // here is the key chosen before hashing: the bare
                                                                // Name for META validation, Copypath plus Name for a
                                                                // USB key.
                                                                DistinctLSTList.Add(new LST
                                                                {
                                                                    Name = relativeFilePath,
                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                });
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An absent file is recorded as Missing every time,
                                                // with no check for an earlier record of the same
                                                // name.
                                                DistinctLSTList.Add(new LST
                                                {
                                                    Name = relativeFilePath,
                                                    IsFileLevelMD5Valid = "Missing"
                                                });
                                            }
                                        }
                                    }

                                    // Regular file-list loop for the same partition. Every entry
                                    // is examined, but loopCounter advances only inside the
                                    // branches below, once per content item or once per single
                                    // file.
                                    for (int j = 0; j < fileList.Count; j++)
                                    {
                                        // Checked in both modes, so a cancellation raised earlier
                                        // in this partition, including one from the manual-file
                                        // loop, stops this loop before any work.
                                        if (worker.CancellationPending)
                                        {
                                            if (e != null)
                                                e.Cancel = true;
                                            ResetStatusProperties();
                                            break;
                                        }

                                        // Command-line USB runs re-read the device before each
                                        // file. On an unplug the loop breaks with USBUnplugged
                                        // set, but the partition loop is not stopped by this break
                                        // and carries on to its next pass.
                                        if (isCommandline && !IsMETAFileValidation)
                                        {
                                            USBDeviceInfo consoleDevice = new USBDeviceInfo(ConsoleSelectedUSB.DriveLetter);
                                            GetDiskInformation(consoleDevice);
                                            if (MessageStatus == Constants.DriveDetectionError || MessageStatus == Constants.USBUnplugged)
                                            {
                                                MessageStatus = Constants.USBUnplugged;
                                                break;
                                            }
                                        }

                                        if (isCommandline == false)
                                        {
                                            if (worker.CancellationPending)
                                            {
                                                if (e != null)
                                                    e.Cancel = true;

                                                ResetStatusProperties();
                                                break;
                                            }
                                        }
                                        USBRecoveryCreator.Model.File recoveryFile = fileList[j];
                                        // Only entries of the current partition are processed.
                                        // Entries of other partitions do not advance loopCounter
                                        // in this loop.
                                        if (objDDM.Recovery.PartitionList[i].ID == recoveryFile.Partition)
                                        {
                                            // Stores the folder of FilePath in the drivePath field
                                            // each time a matching entry is reached.
                                            drivePath = Path.GetDirectoryName(FilePath);
                                            Path.Combine(drivePath, recoveryFile.Name);
                                            string drv = SelectedUSB.DriveLetter + @"\";
                                            Path.Combine(drivePath, recoveryFile.Name);
                                            // fileName starts as the bare entry name and is
                                            // replaced by a full path once a path is built below.
                                            fileName = recoveryFile.Name;
                                            string ext = Path.GetExtension(fileList[j].Name);

                                            // ISO entries are left out of this walk entirely: no
                                            // hash, no record and no step of loopCounter. ToLower
                                            // makes the test case-insensitive, so .ISO is skipped
                                            // too.
                                            if (ext.ToLower() != ".iso")
                                            {
                                                // For a USB key the entry's Copy value decides how
                                                // it is checked. Copy == 0 means each listed
                                                // FileContent is hashed on its own, and any other
                                                // value means the entry is one file at CopyPath +
                                                // backslash + Name. META validation takes the last
                                                // branch of this block.
                                                if (IsMETAFileValidation == false)
                                                {
                                                    if (recoveryFile.Copy == 0)
                                                    {
                                                        // Each FileContent carries its own Path and either
                                                        // CheckSHA or MD5. An empty content list records
                                                        // nothing and does not move loopCounter.
                                                        List<FileContent> fileContentList = recoveryFile.FileContentList;

                                                        if (fileContentList.Count > 0)
                                                        {
                                                            // loopCounter advances once per content item, so an
                                                            // entry with 5 contents adds 5, as long as
                                                            // ProgressPercentage is below 100.
                                                            for (int k = 0; k < fileContentList.Count; k++)
                                                            {
                                                                // A break on cancellation ends only this content
                                                                // loop. The file loop then stops at its own check on
                                                                // the next entry.
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }

                                                                if (ProgressPercentage < 100)
                                                                {
                                                                    loopCounter++;
                                                                }
                                                                // Content items with an empty Path are counted for
                                                                // progress but not hashed or recorded.
                                                                if (!string.IsNullOrEmpty(fileContentList[k].Path))
                                                                {
                                                                    FileContent fileContent = fileContentList[k];

                                                                    var fPath = fileContent.Path;

                                                                    // Only a single leading dot is removed; for example
                                                                    // ..x becomes .x. The remainder is then joined to
                                                                    // the root with a backslash.
                                                                    if (fPath.StartsWith("."))
                                                                        fPath = fPath.Substring(1);

                                                                    // Unlike the manual-file and single-file paths, a
                                                                    // backslash is inserted after the root here.
                                                                    // Example: with root E: and Path data\a.bin, the
                                                                    // result is E:\data\a.bin.
                                                                    string path = sourceRootPath + "\\" + fPath;

                                                                    // fileName now holds the full path, which the log
                                                                    // lines below report.
                                                                    fileName = path;

                                                                    // GUI branch for content items. A non-empty CheckSHA
                                                                    // uses SHA-256 when its length is SHA256Length and
                                                                    // records nothing for any other length. An empty
                                                                    // CheckSHA falls to MD5 when MD5 has MD5Length
                                                                    // characters, and to CRC for any other MD5 length.
                                                                    if (!isCommandline)
                                                                    {
                                                                        if (!string.IsNullOrEmpty(fileContent.CheckSHA))
                                                                        {
                                                                            if (fileContent.CheckSHA.Length == Constants.SHA256Length)
                                                                            {
                                                                                // Presence is checked only after the algorithm has
                                                                                // been chosen. An absent content file is recorded as
                                                                                // Invalid, not Missing, under its raw Path.
                                                                                if (System.IO.File.Exists(path))
                                                                                {
                                                                                    string fileHashValue = sha256.sha256_hash(path);

                                                                                    if (fileHashValue == fileContent.CheckSHA)
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (worker.WorkerReportsProgress)
                                                                                            {
                                                                                                // Matched content items pause 1500 ms before each
                                                                                                // report, three times the pause used for manual
                                                                                                // files. 40 such items add a minute to the run.
                                                                                                Thread.Sleep(1500);
                                                                                                worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                                            // Content items use the "Validating USB..." label,
                                                                                            // while the manual files and the duplicate paths use
                                                                                            // "Validating ...".
                                                                                            Console.Write("\rValidating USB...{0}%    ", ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // On a mismatch, cancellation is checked before
                                                                                        // anything is logged, so a cancelled run does not
                                                                                        // record the item.
                                                                                        if (worker.CancellationPending)
                                                                                        {
                                                                                            if (e != null)
                                                                                                e.Cancel = true;

                                                                                            ResetStatusProperties();
                                                                                            break;
                                                                                        }
                                                                                        // The duplicate check gets the raw Path, leading dot
                                                                                        // included, while the failure record below is keyed
                                                                                        // on fPath without the dot.
                                                                                        if (ValidateDuplicateEntry(
                                                                                            fileContent.Path,
                                                                                            sourceRootPath))
                                                                                        {
                                                                                            if (!isCommandline)
                                                                                            {
                                                                                                if (worker.WorkerReportsProgress)
                                                                                                {
                                                                                                    // Accepted duplicates report at the shorter 500 ms
                                                                                                    // pace and are not recorded.
                                                                                                    Thread.Sleep(500);
                                                                                                    worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                ProgressPercentage = Convert.ToInt32(loopCounter * percentPerFile);
                                                                                                Console.Write("\rValidating ...{0}%    ", ProgressPercentage);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The log line pairs the expected CheckSHA with the
                                                                                            // computed hash and the full path held in fileName.
                                                                                            Logger.Log("SHA-2/MD5 Value for " + Constants.OrderNo +
                                                                                                    " is " + fileContent.CheckSHA + " for " + fileName +
                                                                                                   ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                                            // Records are kept once per fPath and, unlike
                                                                                            // manual-file records, carry no expected hash.
                                                                                            if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                            {
                                                                                                DistinctLSTList.Add(new LST
                                                                                                {
                                                                                                    Name = fPath,
                                                                                                    CopyPath = fPath,
                                                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                                                });
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The absent content file is recorded under its raw
                                                                                    // Path, so the key can differ from the fPath keys
                                                                                    // used for mismatches.
                                                                                    DistinctLSTList.Add(new LST
                                                                                    {
                                                                                        Name = fileContent.Path,
                                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                                    });
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (fileContent.MD5.Length ==
                                                                         Constants.MD5Length)
                                                                        {
                                                                            // MD5 branch for content items with no CheckSHA. A
                                                                            // null MD5 throws on the length test above and ends
                                                                            // the run through the generic handler.
                                                                            if (System.IO.File.Exists(path))
                                                                            {
                                                                                string fileHashValue =
                                                                                    md5Cyrpto.GetFileMD5Hash(path);
                                                                                // Ordinal comparison, so GetFileMD5Hash's output and
                                                                                // the stored MD5 must agree in letter case.
                                                                                if (fileHashValue ==
                                                                                    fileContent.MD5)
                                                                                {
                                                                                    if (!isCommandline)
                                                                                    {
                                                                                        if (worker.WorkerReportsProgress)
                                                                                        {
                                                                                            Thread.Sleep(1500);
                                                                                            worker.ReportProgress(
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter *
                                                                                                    percentPerFile));
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        ProgressPercentage =
                                                                                            Convert.ToInt32(loopCounter *
                                                                                                            percentPerFile);
                                                                                        Console.Write(
                                                                                            "\rValidating USB...{0}%    ",
                                                                                            ProgressPercentage);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // A cancellation found on a mismatch ends the
                                                                                    // content loop before the duplicate check, leaving
                                                                                    // the item unrecorded.
                                                                                    if (worker.CancellationPending)
                                                                                    {
                                                                                        if (e != null)
                                                                                            e.Cancel = true;

                                                                                        ResetStatusProperties();
                                                                                        break;
                                                                                    }
                                                                                    // An accepted duplicate is reported at the current
                                                                                    // loopCounter and is not recorded as a failure.
                                                                                    if (ValidateDuplicateEntry(
                                                                                        fileContent.Path, sourceRootPath))
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (
                                                                                                worker.WorkerReportsProgress)
                                                                                            {
                                                                                                Thread.Sleep(500);
                                                                                                worker.ReportProgress(
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ProgressPercentage =
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter * percentPerFile);
                                                                                            Console.Write(
                                                                                                "\rValidating ...{0}%    ",
                                                                                                ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Logs the stored MD5 and the computed value before
                                                                                        // the failure record, which is kept once per fPath.
                                                                                        Logger.Log("SHA-2/MD5 Value for " +
                                                                                                Constants.OrderNo +
                                                                                                " is " + fileContent.MD5 +
                                                                                                " for " + fileName +
                                                                                               ". The generated SHA-2/MD5 value is " +
                                                                                            fileHashValue);

                                                                                        if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                        {
                                                                                            DistinctLSTList.Add(
                                                                                                 new LST
                                                                                                 {
                                                                                                     Name = fPath,
                                                                                                     CopyPath = fPath,
                                                                                                     IsFileLevelMD5Valid
                                                                                                         = "Invalid"
                                                                                                 });
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // An absent content file in the MD5 branch is
                                                                                // recorded as Invalid under its raw Path, with no
                                                                                // check for an earlier record.
                                                                                DistinctLSTList.Add(new LST
                                                                                {
                                                                                    Name = fileContent.Path,
                                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                                });
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // CRC branch for content items, used when CheckSHA
                                                                            // is empty and MD5 has any length other than
                                                                            // MD5Length, zero included. Failures are caught per
                                                                            // item, so one unreadable file does not end the run.
                                                                            try
                                                                            {
                                                                                // Checked before the file is read, so a cancelled
                                                                                // run does not start another checksum.
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }

                                                                                if (System.IO.File.Exists(path))
                                                                                {
                                                                                    ulong fileHashValue =
                                                                                        USBComponentManager
                                                                                            .GenerateFileInformation(path,
                                                                                                false);

                                                                                    // Hex formatting and zero padding as for manual
                                                                                    // files. In this case the stored MD5 field holds the
                                                                                    // CRC text.
                                                                                    var fileHash = fileHashValue.ToString("X");
                                                                                    fileHash = fileHash.PadLeft(Constants.CRCLength, '0');

                                                                                    if (fileHash ==
                                                                                        fileContent.MD5)
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (
                                                                                                worker
                                                                                                    .WorkerReportsProgress)
                                                                                            {
                                                                                                Thread.Sleep(500);
                                                                                                worker.ReportProgress(
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ProgressPercentage =
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter * percentPerFile);
                                                                                            Console.Write(
                                                                                                "\rValidating ...{0}%    ",
                                                                                                ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // On a mismatch a pending cancellation ends the
                                                                                        // content loop before the duplicate check.
                                                                                        if (worker.CancellationPending)
                                                                                        {
                                                                                            if (e != null)
                                                                                                e.Cancel = true;

                                                                                            ResetStatusProperties();
                                                                                            break;
                                                                                        }
                                                                                        if (ValidateDuplicateEntry(
                                                                                            fileContent.Path, sourceRootPath))
                                                                                        {
                                                                                            if (!isCommandline)
                                                                                            {
                                                                                                if (
                                                                                                    worker
                                                                                                        .WorkerReportsProgress)
                                                                                                {
                                                                                                    Thread.Sleep(500);
                                                                                                    worker.ReportProgress(
                                                                                                        Convert
                                                                                                            .ToInt32(
                                                                                                                loopCounter *
                                                                                                                percentPerFile));
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                ProgressPercentage =
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile);
                                                                                                Console.Write(
                                                                                                    "\rValidating ...{0}%    ",
                                                                                                    ProgressPercentage);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Logs the padded hex text, the same value that was
                                                                                            // compared.
                                                                                            Logger.Log(
                                                                                             "SHA-2/MD5 Value for " +
                                                                                                           Constants.OrderNo +
                                                                                                  " is " + fileContent.MD5 +
                                                                                                  " for " + fileName +
                                                                                               ". The generated SHA-2/MD5 value is " +
                                                                                            fileHash);

                                                                                            if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                            {
                                                                                                DistinctLSTList.Add(
                                                                                                    new LST
                                                                                                    {
                                                                                                        Name = fPath,
                                                                                                        CopyPath = fPath,
                                                                                                        IsFileLevelMD5Valid
                                                                                                            = "Invalid"
                                                                                                    });
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // An absent file in the CRC branch is recorded as
                                                                                    // Invalid under its raw Path.
                                                                                    DistinctLSTList.Add(new LST
                                                                                    {
                                                                                        Name = fileContent.Path,
                                                                                        IsFileLevelMD5Valid
                                                                                            = "Invalid"
                                                                                    });
                                                                                }
                                                                            }
                                                                            catch (Exception er)
                                                                            {
                                                                                // A cancellation found while handling the error ends
                                                                                // the content loop without recording the item.
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }
                                                                                // The full exception goes to the log only when
                                                                                // extensive logging is on. The short line after it
                                                                                // is written in every case.
                                                                                if (Constants.IsExtensiveLog)
                                                                                {
                                                                                    Logger.LogException(
                                                                                        "There was an exception while generating CRC/MD5",
                                                                                        er);
                                                                                }
                                                                                Logger.Log(
                                                                                    "There was an exception while generating CRC/MD5");
                                                                                // The item that could not be read is recorded as
                                                                                // Invalid under its raw Path, and the loop moves on
                                                                                // to the next item.
                                                                                DistinctLSTList.Add(new LST
                                                                                {
                                                                                    Name = fileContent.Path,
                                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                                });
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Command-line branch for content items. The
                                                                        // algorithm choice, the presence checks and the
                                                                        // records match the GUI branch above, and progress
                                                                        // is written to the console instead of
                                                                        // ReportProgress.
                                                                        if (!string.IsNullOrEmpty(fileContent.CheckSHA))
                                                                        {
                                                                            if (fileContent.CheckSHA.Length ==
                                                                                Constants.SHA256Length)
                                                                            {
                                                                                // An absent item is recorded as Invalid below; a
                                                                                // non-empty CheckSHA of the wrong length records
                                                                                // nothing, as in GUI mode.
                                                                                if (System.IO.File.Exists(path))
                                                                                {
                                                                                    string fileHashValue =
                                                                                        sha256.sha256_hash(path);
                                                                                    if (fileHashValue ==
                                                                                        fileContent.CheckSHA)
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (worker.WorkerReportsProgress)
                                                                                            {
                                                                                                Thread.Sleep(1500);
                                                                                                worker.ReportProgress(
                                                                                                     Convert.ToInt32(
                                                                                                         loopCounter *
                                                                                                         percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // In this branch the console path is the one taken:
                                                                                            // ProgressPercentage comes from loopCounter and
                                                                                            // percentPerFile, and the carriage-return write
                                                                                            // overwrites the previous figure.
                                                                                            ProgressPercentage =
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter * percentPerFile);
                                                                                            Console.Write(
                                                                                                "\rValidating USB...{0}%    ",
                                                                                                ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // A mismatch checks cancellation first; a break here
                                                                                        // leaves only the content loop.
                                                                                        if (worker.CancellationPending)
                                                                                        {
                                                                                            if (e != null)
                                                                                                e.Cancel = true;

                                                                                            ResetStatusProperties();
                                                                                            break;
                                                                                        }
                                                                                        // The duplicate check uses the raw Path, while the
                                                                                        // record below uses fPath.
                                                                                        if (ValidateDuplicateEntry(
                                                                                            fileContent.Path, sourceRootPath))
                                                                                        {
                                                                                            if (!isCommandline)
                                                                                            {
                                                                                                if (
                                                                                                    worker
                                                                                                        .WorkerReportsProgress)
                                                                                                {
                                                                                                    Thread.Sleep(500);
                                                                                                    worker.ReportProgress(
                                                                                                        Convert.ToInt32(
                                                                                                            loopCounter *
                                                                                                            percentPerFile));
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                ProgressPercentage =
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile);
                                                                                                // Accepted duplicates are shown with the shorter
                                                                                                // "Validating ..." label.
                                                                                                Console.Write(
                                                                                                    "\rValidating ...{0}%    ",
                                                                                                    ProgressPercentage);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            Logger.Log("SHA-2/MD5 Value for " +
                                                                                                Constants.OrderNo +
                                                                                                " is " +
                                                                                                fileContent.CheckSHA +
                                                                                                " for " + fileName +
                                                                                                      ". The generated SHA-2/MD5 value is " +
                                                                                            fileHashValue);
                                                                                            // Records once per fPath with no expected hash,
                                                                                            // matching the GUI branch.
                                                                                            if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                            {
                                                                                                DistinctLSTList.Add(
                                                                                                    new LST
                                                                                                    {
                                                                                                        Name = fPath,
                                                                                                        CopyPath = fPath,
                                                                                                        IsFileLevelMD5Valid
                                                                                                            = "Invalid"
                                                                                                    });
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The absent item is recorded as Invalid under its
                                                                                    // raw Path.
                                                                                    DistinctLSTList.Add(new LST
                                                                                    {
                                                                                        Name = fileContent.Path,
                                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                                    });
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (fileContent.MD5.Length ==
                                                                                 Constants.MD5Length)
                                                                        {
                                                                            // MD5 branch; the same rules apply as in GUI mode,
                                                                            // including the throw on a null MD5.
                                                                            if (System.IO.File.Exists(path))
                                                                            {
                                                                                string fileHashValue =
                                                                                    md5Cyrpto.GetFileMD5Hash(path);
                                                                                // Ordinal comparison with the stored MD5 text.
                                                                                if (fileHashValue ==
                                                                                    fileContent.MD5)
                                                                                {
                                                                                    if (!isCommandline)
                                                                                    {
                                                                                        if (worker.WorkerReportsProgress)
                                                                                        {
                                                                                            Thread.Sleep(1500);
                                                                                            worker.ReportProgress(
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter *
                                                                                                    percentPerFile));
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        ProgressPercentage =
                                                                                            Convert.ToInt32(loopCounter *
                                                                                                            percentPerFile);
                                                                                        Console.Write(
                                                                                            "\rValidating USB...{0}%    ",
                                                                                            ProgressPercentage);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Cancellation ends the content loop on a mismatch
                                                                                    // before anything is logged.
                                                                                    if (worker.CancellationPending)
                                                                                    {
                                                                                        if (e != null)
                                                                                            e.Cancel = true;

                                                                                        ResetStatusProperties();
                                                                                        break;
                                                                                    }
                                                                                    if (ValidateDuplicateEntry(
                                                                                        fileContent.Path, sourceRootPath))
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (
                                                                                                worker.WorkerReportsProgress)
                                                                                            {
                                                                                                Thread.Sleep(500);
                                                                                                worker.ReportProgress(
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ProgressPercentage =
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter * percentPerFile);
                                                                                            Console.Write(
                                                                                                "\rValidating ...{0}%    ",
                                                                                                ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Logs the stored MD5, the full path and the
                                                                                        // computed hash.
                                                                                        Logger.Log("SHA-2/MD5 Value for " +
                                                                                                Constants.OrderNo +
                                                                                                " is " + fileContent.MD5 +
                                                                                                " for " + fileName +
                                                                                               ". The generated SHA-2/MD5 value is " +
                                                                                            fileHashValue);
                                                                                        if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                        {
                                                                                            DistinctLSTList.Add(
                                                                                                 new LST
                                                                                                 {
                                                                                                     Name = fPath,
                                                                                                     CopyPath = fPath,
                                                                                                     IsFileLevelMD5Valid
                                                                                                         = "Invalid"
                                                                                                 });
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Absent item: Invalid record under its raw Path.
                                                                                DistinctLSTList.Add(new LST
                                                                                {
                                                                                    Name = fileContent.Path,
                                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                                });
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // CRC branch for command-line content items, caught
                                                                            // per item like the GUI branch.
                                                                            try
                                                                            {
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }

                                                                                if (System.IO.File.Exists(path))
                                                                                {
                                                                                    ulong fileHashValue =
                                                                                        USBComponentManager
                                                                                            .GenerateFileInformation(path,
                                                                                                false);

                                                                                    var fileHash = fileHashValue.ToString("X");
                                                                                    // Example: a checksum of 0x9C with a CRCLength of 8
                                                                                    // formats as 9C and pads to 0000009C before the
                                                                                    // comparison.
                                                                                    fileHash = fileHash.PadLeft(Constants.CRCLength, '0');

                                                                                    if (fileHash ==
                                                                                        fileContent.MD5)
                                                                                    {
                                                                                        if (!isCommandline)
                                                                                        {
                                                                                            if (
                                                                                                worker
                                                                                                    .WorkerReportsProgress)
                                                                                            {
                                                                                                Thread.Sleep(500);
                                                                                                worker.ReportProgress(
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ProgressPercentage =
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter * percentPerFile);
                                                                                            Console.Write(
                                                                                                "\rValidating ...{0}%    ",
                                                                                                ProgressPercentage);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (worker.CancellationPending)
                                                                                        {
                                                                                            if (e != null)
                                                                                                e.Cancel = true;

                                                                                            ResetStatusProperties();
                                                                                            break;
                                                                                        }
                                                                                        if (ValidateDuplicateEntry(
                                                                                            fileContent.Path, sourceRootPath))
                                                                                        {
                                                                                            if (!isCommandline)
                                                                                            {
                                                                                                if (
                                                                                                    worker
                                                                                                        .WorkerReportsProgress)
                                                                                                {
                                                                                                    Thread.Sleep(500);
                                                                                                    worker.ReportProgress(
                                                                                                        Convert.ToInt32(
                                                                                                            loopCounter *
                                                                                                            percentPerFile));
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                ProgressPercentage =
                                                                                                    Convert.ToInt32(
                                                                                                        loopCounter *
                                                                                                        percentPerFile);
                                                                                                Console.Write(
                                                                                                    "\rValidating ...{0}%    ",
                                                                                                    ProgressPercentage);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // This CRC branch checks cancellation once more
                                                                                            // right before logging, so a cancellation raised
                                                                                            // during the duplicate check still keeps the item
                                                                                            // unrecorded.
                                                                                            if (worker.CancellationPending)
                                                                                            {
                                                                                                if (e != null)
                                                                                                    e.Cancel = true;

                                                                                                ResetStatusProperties();
                                                                                                break;
                                                                                            }

                                                                                            Logger.Log(
                                                                                             "SHA-2/MD5 Value for " +
                                                                                                           Constants.OrderNo +
                                                                                                  " is " + fileContent.MD5 +
                                                                                                  " for " + fileName +
                                                                                               ". The generated SHA-2/MD5 value is " +
                                                                                            fileHash);

                                                                                            // Records once per fPath.
                                                                                            if (DistinctLSTList.Where(x => x.CopyPath == fPath).Count() == 0)
                                                                                            {
                                                                                                DistinctLSTList.Add(
                                                                                                     new LST
                                                                                                     {
                                                                                                         Name = fPath,
                                                                                                         CopyPath = fPath,
                                                                                                         IsFileLevelMD5Valid
                                                                                                             = "Invalid"
                                                                                                     });
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // An absent item in the command-line CRC branch is
                                                                                    // recorded as Invalid under its raw Path.
                                                                                    DistinctLSTList.Add(new LST
                                                                                    {
                                                                                        Name = fileContent.Path,
                                                                                        IsFileLevelMD5Valid = "Invalid"
                                                                                    });
                                                                                }
                                                                            }
                                                                            catch (Exception er)
                                                                            {
                                                                                // A cancellation found in the handler ends the
                                                                                // content loop without a record.
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }
                                                                                if (Constants.IsExtensiveLog)
                                                                                {
                                                                                    Logger.LogException(
                                                                                        "There was an exception while generating CRC/MD5",
                                                                                        er);
                                                                                }
                                                                                Logger.Log(
                                                                                    "There was an exception while generating CRC/MD5");
                                                                                // The unreadable item is recorded as Invalid and the
                                                                                // loop goes on.
                                                                                DistinctLSTList.Add(new LST
                                                                                {
                                                                                    Name = fileContent.Path,
                                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                                });
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        #region If LST File Validation
                                                        // Entries with a non-zero Copy value are single
                                                        // files and take one step of loopCounter each, while
                                                        // progress is below 100.
                                                        if (ProgressPercentage < 100)
                                                        {
                                                            loopCounter++;
                                                        }

                                                        // relativeFilePath, CopyPath + backslash + Name,
                                                        // keys both the duplicate check and the failure
                                                        // record.
                                                        var relativeFilePath = recoveryFile.CopyPath + "\\" + recoveryFile.Name;

                                                        // The root goes directly before CopyPath with no
                                                        // separator added, as for manual files. Example:
                                                        // root E: and CopyPath \sources give
                                                        // E:\sources\Name.
                                                        string path = sourceRootPath + recoveryFile.CopyPath + "\\" + recoveryFile.Name;
                                                        fileName = path;
                                                        // An absent file is recorded as Missing. Presence is
                                                        // checked once, before the split by mode.
                                                        if (System.IO.File.Exists(path))
                                                        {
                                                            // GUI branch for single files, where only SHA-256 is
                                                            // accepted. A CheckSHA of any other length, empty
                                                            // included, is reported as a corrupted META file and
                                                            // ends the file loop. A null CheckSHA throws on
                                                            // Length and is handled by the generic handler.
                                                            if (!isCommandline)
                                                            {
                                                                if (recoveryFile.CheckSHA.Length == Constants.SHA256Length)
                                                                {
                                                                    // Presence was confirmed above, so this repeat check
                                                                    // only fails if the file disappears in between.
                                                                    if (System.IO.File.Exists(path))
                                                                    {
                                                                        string fileHashValue = sha256.sha256_hash(path);
                                                                        if (fileHashValue ==
                                                                            recoveryFile.CheckSHA)
                                                                        {
                                                                            if (!isCommandline)
                                                                            {
                                                                                if (worker.WorkerReportsProgress)
                                                                                {
                                                                                    // Matched single files pause 1500 ms in GUI mode
                                                                                    // before each report.
                                                                                    Thread.Sleep(1500);
                                                                                    worker.ReportProgress(
                                                                                        Convert.ToInt32(
                                                                                            loopCounter *
                                                                                            percentPerFile));
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                ProgressPercentage =
                                                                                    Convert.ToInt32(loopCounter *
                                                                                                    percentPerFile);
                                                                                Console.Write(
                                                                                    "\rValidating USB...{0}%    ",
                                                                                    ProgressPercentage);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // On a mismatch, cancellation is checked before the
                                                                            // duplicate check and again before logging.
                                                                            if (worker.CancellationPending)
                                                                            {
                                                                                if (e != null)
                                                                                    e.Cancel = true;

                                                                                ResetStatusProperties();
                                                                                break;
                                                                            }
                                                                            // The duplicate check and the record share
                                                                            // relativeFilePath as the key.
                                                                            if (ValidateDuplicateEntry(
                                                                                relativeFilePath,
                                                                                sourceRootPath))
                                                                            {
                                                                                if (!isCommandline)
                                                                                {
                                                                                    if (
                                                                                        worker.WorkerReportsProgress)
                                                                                    {
                                                                                        Thread.Sleep(500);
                                                                                        worker.ReportProgress(
                                                                                            Convert.ToInt32(
                                                                                                loopCounter *
                                                                                                percentPerFile));
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    ProgressPercentage =
                                                                                        Convert.ToInt32(
                                                                                            loopCounter * percentPerFile);
                                                                                    Console.Write(
                                                                                        "\rValidating ...{0}%    ",
                                                                                        ProgressPercentage);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }

                                                                                // Logs the expected CheckSHA, the entry name and the
                                                                                // computed hash.
                                                                                Logger.Log("SHA-2/MD5 Value for " +
                                                                                       Constants.OrderNo +
                                                                                           " is " + recoveryFile.CheckSHA +
                                                                                           " for " + recoveryFile.Name +
                                                                                        ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                                // Records once per relative path.
                                                                                if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                                {
                                                                                    DistinctLSTList.Add(
                                                                                        new LST
                                                                                        {
                                                                                            Name = relativeFilePath,
                                                                                            CopyPath =
                                                                                                relativeFilePath,
                                                                                            IsFileLevelMD5Valid
                                                                                                = "Invalid"
                                                                                        });
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Recorded as Invalid if the file vanished between
                                                                        // the two presence checks.
                                                                        DistinctLSTList.Add(new LST
                                                                        {
                                                                            Name = relativeFilePath,
                                                                            IsFileLevelMD5Valid = "Invalid"
                                                                        });
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Wrong-length CheckSHA in GUI mode: after a
                                                                    // cancellation check, the run is cancelled and the
                                                                    // corrupted-META message is queued.
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }

                                                                    if (isCommandline)
                                                                        continue;

                                                                    // The queued delegate reads fileName when it runs.
                                                                    // At this point that field holds this entry's path.
                                                                    MessageStatus = Constants.CorruptedMETAFile;

                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    worker.CancelAsync();

                                                                    #region Error Messages

                                                                    Application.Current.Dispatcher.BeginInvoke(
                                                                        DispatcherPriority.Normal,
                                                                        (Action)delegate ()
                                                                        {
                                                                            MessageProperties(
                                                                               App.LanguageInfo["USBKeyHeading"],
                                                                               string.Format(App.LanguageInfo["InvalidMETAFile"],
                                                                               fileName),
                                                                                "",
                                                                                Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush",
                                                                                false, true, "", App.LanguageInfo["txtExit"]);

                                                                            SendProgresstoDDS(Constants.USBcreationfinished, string.Format("Recovery META file could not be validated. Please try another file.",
                                                                               fileName), "USB creation finished");

                                                                            Logger.Log(string.Format("Recovery META file could not be validated. Please try another file.",
                                                                               fileName));

                                                                            IsCreateUSBEnable = true;
                                                                            mainVM.IsLoaderVisible = "Hidden";
                                                                            mainVM.IsMessageFlyoutVisible = true;
                                                                        });

                                                                    #endregion
                                                                    // break ends the regular file loop, so the remaining
                                                                    // files of this partition are not checked. The
                                                                    // partition loop then meets its GUI cancellation
                                                                    // check.
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Command-line branch for single files. An empty or
                                                                // null CheckSHA falls back to ISOLevelMD5, read as
                                                                // MD5 at MD5Length characters and as CRC otherwise.
                                                                // A non-empty CheckSHA of the wrong length records
                                                                // nothing.
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }

                                                                // The null test here keeps a missing CheckSHA from
                                                                // throwing, unlike the GUI branch.
                                                                if (recoveryFile.CheckSHA != null && recoveryFile.CheckSHA.Length > 0)
                                                                {
                                                                    if (recoveryFile.CheckSHA.Length == Constants.SHA256Length)
                                                                    {
                                                                        if (System.IO.File.Exists(path))
                                                                        {
                                                                            // SHA-256 of the file, compared ordinally with the
                                                                            // stored value.
                                                                            string fileHashValue = sha256.sha256_hash(path);
                                                                            if (fileHashValue ==
                                                                                recoveryFile.CheckSHA)
                                                                            {
                                                                                if (!isCommandline)
                                                                                {
                                                                                    if (worker.WorkerReportsProgress)
                                                                                    {
                                                                                        Thread.Sleep(1500);
                                                                                        worker.ReportProgress(
                                                                                            Convert.ToInt32(
                                                                                                loopCounter *
                                                                                                percentPerFile));
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The console path is taken in this branch: the
                                                                                    // percentage is rewritten on one line.
                                                                                    ProgressPercentage =
                                                                                        Convert.ToInt32(loopCounter *
                                                                                                        percentPerFile);
                                                                                    Console.Write(
                                                                                        "\rValidating USB...{0}%    ",
                                                                                        ProgressPercentage);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (worker.CancellationPending)
                                                                                {
                                                                                    if (e != null)
                                                                                        e.Cancel = true;

                                                                                    ResetStatusProperties();
                                                                                    break;
                                                                                }
                                                                                // The duplicate check keyed on relativeFilePath; if
                                                                                // it is accepted, only progress is reported.
                                                                                if (ValidateDuplicateEntry(
                                                                                    relativeFilePath,
                                                                                    sourceRootPath))
                                                                                {
                                                                                    if (!isCommandline)
                                                                                    {
                                                                                        if (
                                                                                            worker.WorkerReportsProgress)
                                                                                        {
                                                                                            Thread.Sleep(500);
                                                                                            worker.ReportProgress(
                                                                                                Convert.ToInt32(
                                                                                                    loopCounter *
                                                                                                    percentPerFile));
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        ProgressPercentage =
                                                                                            Convert.ToInt32(
                                                                                                loopCounter * percentPerFile);
                                                                                        Console.Write(
                                                                                            "\rValidating ...{0}%    ",
                                                                                            ProgressPercentage);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Logs the stored CheckSHA and the computed hash
                                                                                    // before the once-per-path record.
                                                                                    Logger.Log("SHA-2/MD5 Value for " +
                                                                                           Constants.OrderNo +
                                                                                               " is " + recoveryFile.CheckSHA +
                                                                                               " for " + recoveryFile.Name +
                                                                                            ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                                    if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                                    {
                                                                                        DistinctLSTList.Add(
                                                                                            new LST
                                                                                            {
                                                                                                Name = relativeFilePath,
                                                                                                CopyPath =
                                                                                                    relativeFilePath,
                                                                                                IsFileLevelMD5Valid
                                                                                                    = "Invalid"
                                                                                            });
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // Recorded as Invalid if the file vanished after the
                                                                            // first presence check.
                                                                            DistinctLSTList.Add(new LST
                                                                            {
                                                                                Name = relativeFilePath,
                                                                                IsFileLevelMD5Valid = "Invalid"
                                                                            });
                                                                        }
                                                                    }
                                                                }
                                                                else if (recoveryFile.ISOLevelMD5.Length == Constants.MD5Length)
                                                                {
                                                                    // MD5 branch, chosen when ISOLevelMD5 has MD5Length
                                                                    // characters. A null ISOLevelMD5 throws on the
                                                                    // length test and goes to the generic handler.
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }
                                                                    // No try surrounds this read, so a read failure ends
                                                                    // the whole run in the generic handler rather than
                                                                    // recording one file, unlike the CRC branch below.
                                                                    string fileHashValue =
                                                                        md5Cyrpto.GetFileMD5Hash(path);
                                                                    if (fileHashValue == recoveryFile.ISOLevelMD5)
                                                                    {
                                                                        if (!isCommandline)
                                                                        {
                                                                            if (worker.WorkerReportsProgress)
                                                                            {
                                                                                Thread.Sleep(2000);
                                                                                worker.ReportProgress(
                                                                                    Convert.ToInt32(loopCounter *
                                                                                                    percentPerFile));
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // Console progress from loopCounter, as elsewhere in
                                                                            // command-line runs.
                                                                            ProgressPercentage = Convert.ToInt32(
                                                                                loopCounter * percentPerFile);
                                                                            Console.Write("\rValidating ...{0}%    ",
                                                                                ProgressPercentage);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (worker.CancellationPending)
                                                                        {
                                                                            if (e != null)
                                                                                e.Cancel = true;

                                                                            ResetStatusProperties();
                                                                            break;
                                                                        }
                                                                        // An accepted duplicate reports progress and is not
                                                                        // recorded.
                                                                        if (ValidateDuplicateEntry(
                                                                            relativeFilePath, sourceRootPath))
                                                                        {
                                                                            if (!isCommandline)
                                                                            {
                                                                                if (
                                                                                    worker.WorkerReportsProgress)
                                                                                {
                                                                                    Thread.Sleep(500);
                                                                                    worker.ReportProgress(
                                                                                        Convert.ToInt32(
                                                                                            loopCounter *
                                                                                            percentPerFile));
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                ProgressPercentage =
                                                                                    Convert.ToInt32(
                                                                                        loopCounter * percentPerFile);
                                                                                Console.Write(
                                                                                    "\rValidating ...{0}%    ",
                                                                                    ProgressPercentage);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (worker.CancellationPending)
                                                                            {
                                                                                if (e != null)
                                                                                    e.Cancel = true;

                                                                                ResetStatusProperties();
                                                                                break;
                                                                            }
                                                                            // Logs ISOLevelMD5 as the expected value next to the
                                                                            // computed MD5.
                                                                            Logger.Log("SHA-2/MD5 Value for " +
                                                                                       Constants.OrderNo +
                                                                                           " is " + recoveryFile.ISOLevelMD5 +
                                                                                           " for " + recoveryFile.Name +
                                                                                        ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                            // Records once per relative path.
                                                                            if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                            {
                                                                                DistinctLSTList.Add(
                                                                                    new LST
                                                                                    {
                                                                                        Name = relativeFilePath,
                                                                                        CopyPath =
                                                                                            relativeFilePath,
                                                                                        IsFileLevelMD5Valid
                                                                                            = "Invalid"
                                                                                    });
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // CRC branch in a try: a failure to read this one
                                                                    // file is recorded as Invalid and the loop carries
                                                                    // on.
                                                                    try
                                                                    {
                                                                        if (worker.CancellationPending)
                                                                        {
                                                                            if (e != null)
                                                                                e.Cancel = true;

                                                                            ResetStatusProperties();
                                                                            break;
                                                                        }

                                                                        // Formatted as upper-case hex and zero-padded to
                                                                        // CRCLength, then compared with ISOLevelMD5.
                                                                        ulong fileHashValue = USBComponentManager
                                                                                .GenerateFileInformation(path, false);
                                                                        var fileHash = fileHashValue.ToString("X");
                                                                        fileHash = fileHash.PadLeft(Constants.CRCLength, '0');

                                                                        if (fileHash == recoveryFile.ISOLevelMD5)
                                                                        {
                                                                            if (!isCommandline)
                                                                            {
                                                                                if (worker.WorkerReportsProgress)
                                                                                {
                                                                                    Thread.Sleep(500);
                                                                                    worker.ReportProgress(
                                                                                        Convert.ToInt32(loopCounter *
                                                                                                        percentPerFile));
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                ProgressPercentage = Convert.ToInt32(
                                                                                    loopCounter * percentPerFile);
                                                                                Console.Write("\rValidating ...{0}%    ",
                                                                                    ProgressPercentage);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // On a mismatch, cancellation is checked before the
                                                                            // duplicate check.
                                                                            if (worker.CancellationPending)
                                                                            {
                                                                                if (e != null)
                                                                                    e.Cancel = true;

                                                                                ResetStatusProperties();
                                                                                break;
                                                                            }
                                                                            if (ValidateDuplicateEntry(
                                                                                relativeFilePath, sourceRootPath))
                                                                            {
                                                                                if (!isCommandline)
                                                                                {
                                                                                    if (
                                                                                        worker.WorkerReportsProgress)
                                                                                    {
                                                                                        Thread.Sleep(500);
                                                                                        worker.ReportProgress(
                                                                                            Convert.ToInt32(
                                                                                                loopCounter *
                                                                                                percentPerFile));
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    ProgressPercentage =
                                                                                        Convert.ToInt32(
                                                                                            loopCounter * percentPerFile);
                                                                                    Console.Write(
                                                                                        "\rValidating ...{0}%    ",
                                                                                        ProgressPercentage);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Logs the padded hex value that was compared.
                                                                                Logger.Log("SHA-2/MD5 Value for " +
                                                                                       Constants.OrderNo +
                                                                                           " is " + recoveryFile.ISOLevelMD5 +
                                                                                           " for " + recoveryFile.Name +
                                                                                        ". The generated SHA-2/MD5 value is " + fileHash);

                                                                                if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                                {
                                                                                    DistinctLSTList.Add(
                                                                                        new LST
                                                                                        {
                                                                                            Name = relativeFilePath,
                                                                                            CopyPath =
                                                                                                relativeFilePath,
                                                                                            IsFileLevelMD5Valid
                                                                                                = "Invalid"
                                                                                        });
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    catch (Exception er)
                                                                    {
                                                                        // A cancellation found in the handler ends the file
                                                                        // loop without a record.
                                                                        if (worker.CancellationPending)
                                                                        {
                                                                            if (e != null)
                                                                                e.Cancel = true;

                                                                            ResetStatusProperties();
                                                                            break;
                                                                        }
                                                                        if (Constants.IsExtensiveLog)
                                                                        {
                                                                            Logger.LogException(
                                                                                "There was an exception while generating CRC/MD5",
                                                                                er);
                                                                        }
                                                                        Logger.Log(
                                                                            "There was an exception while generating CRC/MD5");
                                                                        // The unreadable file is recorded as Invalid under
                                                                        // relativeFilePath.
                                                                        DistinctLSTList.Add(new LST
                                                                        {
                                                                            Name = relativeFilePath,
                                                                            IsFileLevelMD5Valid = "Invalid"
                                                                        });
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // File absent from the key: one Missing record per
                                                            // occurrence, with no check for an earlier record.
                                                            DistinctLSTList.Add(new LST
                                                            {
                                                                Name = relativeFilePath,
                                                                IsFileLevelMD5Valid = "Missing"
                                                            });
                                                        }
                                                        #endregion
                                                    }
                                                }
                                                else
                                                {
                                                    #region If MetaFile Validation
                                                    // META validation branch, taken for every non-ISO
                                                    // entry when IsMETAFileValidation is set, whatever
                                                    // its Copy value. SHA, MD5 and CRC are tried in the
                                                    // same order as for USB files, with no split by
                                                    // mode.
                                                    if (worker.CancellationPending)
                                                    {
                                                        if (e != null)
                                                            e.Cancel = true;

                                                        ResetStatusProperties();
                                                        break;
                                                    }
                                                    // One step of loopCounter per file while progress is
                                                    // below 100.
                                                    if (ProgressPercentage < 100)
                                                    {
                                                        loopCounter++;
                                                    }

                                                    string path = string.Empty;

                                                    // The record key is CopyPath + backslash + Name,
                                                    // although the file is read from beside the META
                                                    // file by Name alone. Example: root C:\img, CopyPath
                                                    // \sources and Name a.wim give path C:\img\a.wim and
                                                    // key \sources\a.wim.
                                                    var relativeFilePath = recoveryFile.CopyPath + "\\" + recoveryFile.Name;
                                                    if (IsMETAFileValidation)
                                                        path = sourceRootPath + "\\" + recoveryFile.Name;
                                                    else
                                                        path = sourceRootPath + recoveryFile.CopyPath + "\\" + recoveryFile.Name;

                                                    // fileName holds the local path that the queued
                                                    // messages and logs refer to.
                                                    fileName = path;

                                                    // An absent file is recorded as Missing under the
                                                    // CopyPath-based key.
                                                    if (System.IO.File.Exists(path))
                                                    {
                                                        // A null CheckSHA throws on Length here and ends the
                                                        // run through the generic handler. A value of
                                                        // SHA256Length characters is compared as SHA-256,
                                                        // and anything else falls through to ISOLevelMD5.
                                                        if (recoveryFile.CheckSHA.Length ==
                                                            Constants.SHA256Length)
                                                        {
                                                            string fileHashValue_sha =
                                                                sha256.sha256_hash(path);
                                                            if (fileHashValue_sha ==
                                                                recoveryFile.CheckSHA)
                                                            {
                                                                if (!isCommandline)
                                                                {
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        // In GUI mode a match waits 2000 ms before
                                                                        // reporting, so 30 matched files add a full minute.
                                                                        Thread.Sleep(2000);
                                                                        worker.ReportProgress(
                                                                            Convert.ToInt32(loopCounter *
                                                                                            percentPerFile));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Command-line runs write the percentage to the
                                                                    // console instead.
                                                                    ProgressPercentage = Convert.ToInt32(
                                                                        loopCounter * percentPerFile);
                                                                    Console.Write("\rValidating ...{0}%    ",
                                                                        ProgressPercentage);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // On a mismatch, cancellation is checked before the
                                                                // duplicate check and again before logging.
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }
                                                                // The duplicate check gets a key made of a backslash
                                                                // plus Name, not the CopyPath-based key used for the
                                                                // record.
                                                                if (ValidateDuplicateEntry(
                                                                    "\\" + recoveryFile.Name, sourceRootPath))
                                                                {
                                                                    if (!isCommandline)
                                                                    {
                                                                        if (
                                                                            worker.WorkerReportsProgress)
                                                                        {
                                                                            Thread.Sleep(500);
                                                                            worker.ReportProgress(
                                                                                Convert.ToInt32(
                                                                                    loopCounter *
                                                                                    percentPerFile));
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ProgressPercentage =
                                                                            Convert.ToInt32(
                                                                                loopCounter * percentPerFile);
                                                                        Console.Write(
                                                                            "\rValidating ...{0}%    ",
                                                                            ProgressPercentage);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }
                                                                    // Logs the expected CheckSHA and the computed
                                                                    // SHA-256.
                                                                    Logger.Log("SHA-2/MD5 Value for " +
                                                                           Constants.OrderNo +
                                                                               " is " + recoveryFile.CheckSHA +
                                                                               " for " + recoveryFile.Name +
                                                                            ". The generated SHA-2/MD5 value is " + fileHashValue_sha);
                                                                    // Records once per CopyPath-based key.
                                                                    if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                    {
                                                                        DistinctLSTList.Add(
                                                                            new LST
                                                                            {
                                                                                Name = relativeFilePath,
                                                                                CopyPath =
                                                                                    relativeFilePath,
                                                                                IsFileLevelMD5Valid
                                                                                    = "Invalid"
                                                                            });
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (recoveryFile.ISOLevelMD5.Length ==
                                                                 Constants.MD5Length)
                                                        {
                                                            // MD5 branch, also without a try, so a read failure
                                                            // ends the run through the generic handler.
                                                            // Cancellation is checked before the file is read.
                                                            if (worker.CancellationPending)
                                                            {
                                                                if (e != null)
                                                                    e.Cancel = true;

                                                                ResetStatusProperties();
                                                                break;
                                                            }
                                                            string fileHashValue =
                                                                md5Cyrpto.GetFileMD5Hash(path);
                                                            // Ordinal comparison with ISOLevelMD5.
                                                            if (fileHashValue == recoveryFile.ISOLevelMD5)
                                                            {
                                                                if (!isCommandline)
                                                                {
                                                                    if (worker.WorkerReportsProgress)
                                                                    {
                                                                        // A 2000 ms pause in GUI mode per matched MD5 file.
                                                                        Thread.Sleep(2000);
                                                                        worker.ReportProgress(
                                                                            Convert.ToInt32(loopCounter *
                                                                                            percentPerFile));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ProgressPercentage = Convert.ToInt32(
                                                                        loopCounter * percentPerFile);
                                                                    Console.Write("\rValidating ...{0}%    ",
                                                                        ProgressPercentage);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }
                                                                // Duplicate check with the backslash-plus-Name key,
                                                                // as in the SHA branch.
                                                                if (ValidateDuplicateEntry(
                                                                    "\\" + recoveryFile.Name, sourceRootPath))
                                                                {
                                                                    if (!isCommandline)
                                                                    {
                                                                        if (
                                                                            worker.WorkerReportsProgress)
                                                                        {
                                                                            Thread.Sleep(500);
                                                                            worker.ReportProgress(
                                                                                Convert.ToInt32(
                                                                                    loopCounter *
                                                                                    percentPerFile));
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ProgressPercentage =
                                                                            Convert.ToInt32(
                                                                                loopCounter * percentPerFile);
                                                                        Console.Write(
                                                                            "\rValidating ...{0}%    ",
                                                                            ProgressPercentage);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }

                                                                    // Logs the stored MD5 and the computed value.
                                                                    Logger.Log("SHA-2/MD5 Value for " +
                                                                           Constants.OrderNo +
                                                                               " is " + recoveryFile.ISOLevelMD5 +
                                                                               " for " + recoveryFile.Name +
                                                                            ". The generated SHA-2/MD5 value is " + fileHashValue);

                                                                    // Records once per relative path.
                                                                    if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                    {
                                                                        DistinctLSTList.Add(
                                                                            new LST
                                                                            {
                                                                                Name = relativeFilePath,
                                                                                CopyPath =
                                                                                    relativeFilePath,
                                                                                IsFileLevelMD5Valid
                                                                                    = "Invalid"
                                                                            });
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // CRC branch: failures are caught per file and
                                                            // recorded as Invalid.
                                                            try
                                                            {
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }

                                                                ulong fileHashValue = USBComponentManager
                                                                    .GenerateFileInformation(path, false);
                                                                var fileHash = fileHashValue.ToString("X");
                                                                // Zero padding makes short checksums comparable.
                                                                // Example: 0x9C with a CRCLength of 8 becomes
                                                                // 0000009C.
                                                                fileHash = fileHash.PadLeft(Constants.CRCLength, '0');

                                                                if (fileHash == recoveryFile.ISOLevelMD5)
                                                                {
                                                                    if (!isCommandline)
                                                                    {
                                                                        if (worker.WorkerReportsProgress)
                                                                        {
                                                                            Thread.Sleep(500);
                                                                            worker.ReportProgress(
                                                                                Convert.ToInt32(loopCounter *
                                                                                                percentPerFile));
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ProgressPercentage =
                                                                            Convert.ToInt32(
                                                                                loopCounter * percentPerFile);
                                                                        Console.Write("\rValidating ...{0}%    ",
                                                                            ProgressPercentage);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (worker.CancellationPending)
                                                                    {
                                                                        if (e != null)
                                                                            e.Cancel = true;

                                                                        ResetStatusProperties();
                                                                        break;
                                                                    }

                                                                    // The duplicate check uses the same
                                                                    // backslash-plus-Name key as the other META
                                                                    // branches.
                                                                    if (ValidateDuplicateEntry(
                                                                        "\\" + recoveryFile.Name, sourceRootPath))
                                                                    {
                                                                        if (!isCommandline)
                                                                        {
                                                                            if (
                                                                                worker
                                                                                    .WorkerReportsProgress)
                                                                            {
                                                                                Thread.Sleep(500);
                                                                                worker.ReportProgress(
                                                                                    Convert.ToInt32(
                                                                                        loopCounter *
                                                                                        percentPerFile));
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ProgressPercentage =
                                                                                Convert.ToInt32(
                                                                                    loopCounter * percentPerFile);
                                                                            Console.Write(
                                                                                "\rValidating ...{0}%    ",
                                                                                ProgressPercentage);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Logs the padded hex text that was compared.
                                                                        Logger.Log(
                                                                        "SHA-2/MD5 Value for " +
                                                                                       Constants.OrderNo +
                                                                               " is " + recoveryFile.ISOLevelMD5 +
                                                                               " for " + recoveryFile.Name +
                                                                            ". The generated SHA-2/MD5 value is " +
                                                                        fileHash);

                                                                        if (DistinctLSTList.Where(x => x.CopyPath == relativeFilePath).Count() == 0)
                                                                        {
                                                                            DistinctLSTList.Add(
                                                                                 new LST
                                                                                 {
                                                                                     Name = relativeFilePath,
                                                                                     CopyPath =
                                                                                         relativeFilePath,
                                                                                     IsFileLevelMD5Valid
                                                                                         = "Invalid"
                                                                                 });
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception er)
                                                            {
                                                                // A cancellation found in the handler ends the file
                                                                // loop without a record.
                                                                if (worker.CancellationPending)
                                                                {
                                                                    if (e != null)
                                                                        e.Cancel = true;

                                                                    ResetStatusProperties();
                                                                    break;
                                                                }
                                                                if (Constants.IsExtensiveLog)
                                                                {
                                                                    Logger.LogException(
                                                                        "There was an exception while generating CRC/MD5",
                                                                        er);
                                                                }
                                                                Logger.Log(
                                                                    "There was an exception while generating CRC/MD5");
                                                                // The unreadable file is recorded as Invalid under
                                                                // the CopyPath-based key.
                                                                DistinctLSTList.Add(new LST
                                                                {
                                                                    Name = relativeFilePath,
                                                                    IsFileLevelMD5Valid = "Invalid"
                                                                });
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // File not found beside the META file: recorded as
                                                        // Missing.
                                                        DistinctLSTList.Add(new LST
                                                        {
                                                            Name = relativeFilePath,
                                                            IsFileLevelMD5Valid = "Missing"
                                                        });
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Unplugged key: the time labels are cleared and the partition
                                    // loop stops.
                                    TimeElapsed = string.Empty;
                                    TimeRemaining = string.Empty;
                                    break;
                                }
                            }
                            // After each partition's files, the next partition is made active when
                            // there are several. SetActivePartition is called once after both
                            // branches.
                            currentPartitionIndex = i;
                            if (objDDM.Recovery.PartitionList.Count > 1)
                                USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                        }
                    }
                    // The console line is set to 100% at the end whatever loopCounter reached,
                    // also after a cancellation, an unplug or an empty key.
                    if (isCommandline == true)
                    {
                        Console.Write("\rValidating ...{0}%    ", 100);
                    }
                    // IsUSBValidationCompleted is set true in both cases. A failed validation is
                    // signalled by DistinctLSTList holding at least one Invalid or Missing record,
                    // and only that case is logged.
                    if (DistinctLSTList.Count > 0)
                    {
                        IsUSBValidationCompleted = true;
                        Logger.Log("Validation failed for USB");
                    }
                    else
                    {
                        IsUSBValidationCompleted = true;
                    }
                }
                else
                {
                    // assemblyPath keeps the folder of the running executable, cut at its last
                    // backslash.
                    assemblyPath = Assembly.GetExecutingAssembly().Location;
                    assemblyPath = assemblyPath.Substring(0, assemblyPath.LastIndexOf('\\'));
                    // With an empty FilePath nothing is validated in this branch and no status is
                    // set.
                    if (!string.IsNullOrEmpty(FilePath))
                    {
                        // The existing collection is cleared before the property gets a new one
                        // built from the LST files in FilePath's folder, so anything holding the
                        // old instance sees it emptied.
                        FinalLSTList.Clear();
                        FinalLSTList = new ObservableCollection<LST>(GetLSTList(FilePath.Substring(0, FilePath.LastIndexOf('\\'))));

                        // An empty list means no LST entries were found, which is reported as a
                        // failure in the else branch.
                        if (FinalLSTList.Count > 0)
                        {
                            try
                            {
                                // Both counters start from zero, so the total below reflects only
                                // this run's file counts.
                                _counter = 0;
                                VerifiedNumber = 0;
                                // The same root DirectoryInfo is passed to both the counting and
                                // the checking pass on every partition.
                                DriveInfo dInfo = new DriveInfo(SelectedUSB.DriveLetter);
                                DirectoryInfo dir = dInfo.RootDirectory;

                                // Counting pass for the LST path: GetFileCount walks the root once
                                // per partition, and the active partition is switched between
                                // calls when there are several.
                                for (int i = 0; i < objDDM.Recovery.PartitionList.Count; i++)
                                {
                                    GetFileCount(dir);
                                    currentPartitionIndex = i;
                                    if (objDDM.Recovery.PartitionList.Count > 1)
                                        USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                                }
                                // An empty key leaves only a status message, and ValidateUSBFiles
                                // is never called.
                                if (_counter == 0)
                                {
                                    MessageStatus = "Selected USB key is empty.";
                                }
                                else
                                {
                                    for (int i = 0; i < objDDM.Recovery.PartitionList.Count; i++)
                                    {
                                        // Cancellation is checked at partition level in both modes
                                        // on this path.
                                        if (worker.CancellationPending)
                                        {
                                            if (e != null)
                                                e.Cancel = true;

                                            ResetStatusProperties();
                                            break;
                                        }

                                        currentPartitionIndex = i;
                                        if (_counter != 0)
                                        {
                                            if (IsUSBUnPlugged == false)
                                            {
                                                // percentPerFile is set from the total inside the
                                                // loop, giving the same value on every partition.
                                                // Example: 250 files give 0.4 per file.
                                                percentPerFile = 100.0 / _counter;

                                                ISProgressVisible = true;

                                                // ValidateUSBFiles receives the same worker and e,
                                                // and does the per-file checking for the active
                                                // partition.
                                                ValidateUSBFiles(dir, worker, e);
                                            }
                                            else
                                            {
                                                // An unplugged key clears the time labels and ends
                                                // the partition loop.
                                                TimeElapsed = string.Empty;
                                                TimeRemaining = string.Empty;
                                                break;
                                            }
                                        }
                                        currentPartitionIndex = i;
                                        if (objDDM.Recovery.PartitionList.Count > 1)
                                            USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, objDDM.Recovery.PartitionList.Count);
                                    }

                                    // The loop iterates over a ToList copy because entries are
                                    // removed from DuplicateLSTList inside it; removing from a
                                    // standard .NET collection while enumerating it directly
                                    // throws InvalidOperationException. Entries marked Valid move
                                    // into DistinctLSTList.
                                    foreach (LST item in DuplicateLSTList.ToList())
                                    {
                                        if (worker.CancellationPending)
                                        {
                                            if (e != null)
                                                e.Cancel = true;

                                            ResetStatusProperties();
                                            break;
                                        }
                                        // The string comparison is exact, so only the value
                                        // "Valid" moves an entry.
                                        if (item.IsFileLevelMD5Valid == "Valid")
                                        {
                                            DuplicateLSTList.Remove(item);
                                            DistinctLSTList.Add(item);
                                        }
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException ua)
                            {
                                // Access failures during the LST walk are logged and swallowed
                                // after SetActivePartition. The run is not marked cancelled and no
                                // status is set.
                                SetActivePartition();

                                if (Constants.IsExtensiveLog)
                                {
                                    Logger.LogException("Unauthorized Access Exception occured", ua);
                                }
                                Logger.Log("Unauthorized Access Exception occured");
                            }
                            catch (Exception ex)
                            {
                                // Any other failure on this path cancels the worker, calls
                                // SetActivePartition and is logged. SetActivePartition runs again
                                // after the branches when there are several partitions.
                                worker.CancelAsync();

                                SetActivePartition();

                                if (Constants.IsExtensiveLog)
                                {
                                    Logger.LogException("Generic Error occured", ex);
                                }
                                Logger.Log("Generic Error occured");
                            }
                        }
                        else
                        {
                            // No LST entries: the status is set, the run is cancelled, and the
                            // queued failure box names the expected file as isoFileName with .lst
                            // appended.
                            MessageStatus = "LST files does not exist in the location.";

                            if (e != null)
                                e.Cancel = true;

                            worker.CancelAsync();

                            #region Error Messages

                            Application.Current.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                (Action)delegate ()
                                {
                                    MessageProperties(
                                       App.LanguageInfo["USBKeyHeading"],
                                       string.Format(App.LanguageInfo["LSTFilesNotFound"],
                                                          isoFileName + ".lst"),
                                        "",
                                        Constants.CrossSymbol,
                                        "FailureMessageBoxBackgroundColorBrush", false, true,
                                        "", App.LanguageInfo["txtExit"]);

                                    SendProgresstoDDS(Constants.USBcreationfinished, string.Format("LST files does not exist in the location.",
                                                                          isoFileName + ".lst"), "USB creation finished");

                                    Logger.Log(string.Format("LST files does not exist in the location.",
                                                                          isoFileName + ".lst"));

                                    IsCreateUSBEnable = true;
                                    mainVM.IsLoaderVisible = "Hidden";
                                    mainVM.IsMessageFlyoutVisible = true;
                                    // ResetStatusProperties runs inside the queued delegate, on
                                    // the UI thread, after the message has been set up.
                                    ResetStatusProperties();
                                });

                            #endregion
                        }
                    }
                }

                // Runs after either branch when the image has more than one partition, including
                // after the inner handlers above, which have already called it once.
                if (objDDM.Recovery.PartitionList.Count > 1)
                    SetActivePartition();
            }
            catch (FileNotFoundException fnf)
            {
                // A missing file ends the run: e is cancelled, the status becomes the
                // ISO-not-found message and validation is marked incomplete. The failure box is
                // queued only in GUI mode.
                if (e != null)
                    e.Cancel = true;
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("File not found", fnf);
                }
                Logger.Log("File not found");
                MessageStatus =
                    Constants.ISOFilenotFoundwithEXE;
                // Unlike the normal ending, which sets IsUSBValidationCompleted to true, this path
                // leaves it false.
                IsUSBValidationCompleted = false;

                if (!isCommandline)
                {
                    if (e != null)
                        e.Cancel = true;

                    worker.CancelAsync();

                    #region Error Messages

                    Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        (Action)delegate ()
                        {
                            MessageProperties(
                               App.LanguageInfo["USBKeyHeading"],
                               string.Format(App.LanguageInfo["ISOFilenotFoundwithEXE"],
                                  fileName),
                                "",
                                Constants.CrossSymbol,
                                "FailureMessageBoxBackgroundColorBrush", false, true,
                                "", App.LanguageInfo["txtExit"]);

                            // The DDS notice receives the exception's stack trace as its message
                            // text.
                            SendProgresstoDDS(Constants.USBcreationfinished, fnf.StackTrace, "USB creation finished");

                            // The log repeats the localized not-found text with the fileName field
                            // as read when the delegate runs.
                            Logger.Log(string.Format(App.LanguageInfo["ISOFilenotFoundwithEXE"],
                                                              fileName));

                            IsCreateUSBEnable = true;
                            mainVM.IsLoaderVisible = "Hidden";
                            mainVM.IsMessageFlyoutVisible = true;
                        });

                    #endregion
                }
            }
            catch (Exception er)
            {
                // Any other exception ends the run as a corrupted LST and is only logged, with no
                // failure box queued. This covers a null stored hash and CancelAsync on a worker
                // without cancellation support.
                IsUSBValidationCompleted = false;
                MessageStatus = "LST file associated with the usb key is corrupted.";
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception during creation of LST list",
                        er);
                }
                Logger.Log("There was an exception during creation of LST list");
            }
            finally
            {
                // Hides the progress bar on every exit path, returns and exceptions included.
                ISProgressVisible = false;
            }
        }
    }
}
