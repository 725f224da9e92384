/*
 * Extracts a UDF disc image onto a target drive and checks duplicate file entries by hash.
 * ExtractISO opens the image and walks it through ExtractDirectory. ExtractDirectory recurses
 * through folders, creates each one through AppendDirectory, and copies files in 16 MB chunks
 * while adding to totalBytesRead and reporting progress against maxBytes. DirSearch fills _counter
 * with a file count, and ExtractISO turns that count into percentPerFile. GetDuplicateFileList
 * builds DuplicateList from the recovery metadata, and ValidateDuplicateEntry then matches a
 * copied file's MD5, SHA-256 or CRC against the values held in that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DiscUtils;
using DiscUtils.Udf;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using System.Windows;
using System.Diagnostics;
using File = USBRecoveryCreator.Model.File;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Method to extract the ISO to the given path
        /// </summary>
        private void ExtractISO(string isoPath, string ExtractionPath, BackgroundWorker copyBackgroundworker, DoWorkEventArgs e)
        {
            // Catches failures that escape ExtractDirectory, mostly from opening the image or
            // reading its UDF structures, since ExtractDirectory catches its own exceptions.
            try
            {
                using (FileStream fs = System.IO.File.Open(isoPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The image is read as UDF with 2048-byte sectors, the usual optical-disc
                    // sector size.
                    UdfReader reader = new UdfReader(fs, 2048);
                    // Uses double division, so for example 400 counted files give 0.25 percent
                    // each.
                    percentPerFile = 100 / (double)_counter;
                    // PathinISO starts as an empty string rather than null, so ExtractDirectory
                    // extends it at every level as well as RootPath.
                    ExtractDirectory(reader.Root, ExtractionPath + "\\", "", copyBackgroundworker, e);
                }
            }
            catch (Exception e1)
            {
                // Setting CopyFailed also stops further subdirectory recursion, because
                // ExtractDirectory checks this status before recursing.
                MessageStatus = Constants.CopyFailed;
                if (e != null)
                    e.Cancel = true;
                if (Constants.IsExtensiveLog)
                    Logger.LogException("Unable to Extract ISO Files", e1);
                Logger.Log("Unable to Extract ISO Files");
            }
        }

        /// <summary>
        /// Method to extract directory and then take action to copy each file from within the iso
        /// </summary>
        private void ExtractDirectory(DiscDirectoryInfo directory, string RootPath, string PathinISO, BackgroundWorker copyBackgroundWorker, DoWorkEventArgs e)
        {

            try
            {
                // Each level appends "\\" plus the folder name, so a sub-folder "boot" under the
                // root gives "\\\\boot" when the root's name is empty.
                if (PathinISO != null)
                {
                    PathinISO = PathinISO + "\\" + directory.Name;
                }
                RootPath = RootPath + "\\" + directory.Name;

                // The folder is created before anything inside it, so the file streams opened
                // below have a parent to write into.
                AppendDirectory(RootPath);
                // Subdirectories are handled before this folder's files, so a deep tree is copied
                // depth-first.
                foreach (var subDirectory in directory.GetDirectories())
                {
                    // Once the status is USBUnplugged or CopyFailed, further recursion is skipped.
                    // The loop itself keeps going, and this folder's own files are still copied.
                    if (MessageStatus != Constants.USBUnplugged && MessageStatus != Constants.CopyFailed)
                    {
                        ExtractDirectory(subDirectory, RootPath, PathinISO, copyBackgroundWorker, e);
                    }
                }

                foreach (var finfo in directory.GetFiles())
                {
                    // loopCounter rises for every file visited, including one that then triggers
                    // cancellation or the FAT32 size stop.
                    loopCounter++;
                    // Cancellation is checked once per file, not inside the chunk loop, so a file
                    // already being copied finishes first.
                    if (copyBackgroundWorker.CancellationPending == true)
                    {
                        if (e != null)
                            e.Cancel = true;
                        ResetStatusProperties();
                        return;
                    }

                    // Set the buffer to 16MB
                    int bufferSize = 16 * Constants.MB;
                    // A fresh 16 MB buffer is allocated for each file.
                    byte[] buffer = new byte[bufferSize];
                    int read = 0;

                    // FAT32 cannot store a file larger than UInt32.MaxValue (4,294,967,295 bytes).
                    // The format name is upper-cased, so "fat32" matches too.
                    if (finfo.Length > UInt32.MaxValue && currentPartitionFormat.ToUpper() == "FAT32")
                    {

                        if (copyBackgroundWorker.CancellationPending == true)
                        {
                            if (e != null)
                                e.Cancel = true;
                            ResetStatusProperties();
                            return;
                        }

                        // This status does not stop recursion in parent folders, since they only
                        // check for USBUnplugged and CopyFailed.
                        MessageStatus = Constants.FileSizeExceededwithFAT32;

                        // In command-line mode, break only leaves this folder's file loop. The
                        // oversized file and the remaining files here are skipped, and the parent
                        // folders carry on.
                        if (isCommandline)
                            break;
                        else
                        {
                            if (e != null)
                                e.Cancel = true;
                            copyBackgroundWorker.CancelAsync();
                            // UI changes go through the dispatcher because this runs on the worker
                            // thread. BeginInvoke does not wait, so the worker reaches the break
                            // before the message is shown.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                             {
                                 MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["FileSizeExceededwithFAT32"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                                 SendProgresstoDDS(Constants.Copyfile, Constants.FileSizeExceededwithFAT32, "Copy file");
                                 Logger.Log(Constants.FileSizeExceededwithFAT32);
                                 IsCreateUSBEnable = true;
                                 mainVM.IsLoaderVisible = "Hidden";
                                 mainVM.IsMessageFlyoutVisible = true;
                                 ResetStatusProperties();
                             }));
                            break;
                        }
                    }

                    // Use file stream read/write to increase speed
                    using (Stream ReadStream = finfo.OpenRead())
                    using (FileStream ws = new FileStream(RootPath + "\\" + finfo.Name, FileMode.Create, FileAccess.Write))
                    {
                        do
                        {
                            // Read may return fewer bytes than requested, so only read bytes are
                            // written. A return of 0 marks the end of the file.
                            read = ReadStream.Read(buffer, 0, bufferSize);
                            if (read == 0)
                                break;

                            ws.Write(buffer, 0, read);
                            totalBytesRead = totalBytesRead + read;
                            // Progress covers the whole image, not one file. For example,
                            // 536,870,912 of 2,147,483,648 bytes gives 25.
                            dProgressPercentage = (totalBytesRead * 100) / maxBytes;

                            // Progress is reported through createUSBWorker, not the worker passed
                            // in. The console line starts with \r so it overwrites itself, and the
                            // trailing spaces clear leftover digits.
                            if (!isCommandline)
                                createUSBWorker.ReportProgress((int)dProgressPercentage);
                            else
                                Console.Write("\rCopying...{0}%      ", Convert.ToInt32(dProgressPercentage));
                                        
                        }
                        while (read > 0);
                        
                    }
                }
            }
            catch (Exception e1)
            {
                // An exception here ends only the current folder. Its parent then stops recursing
                // because of CopyFailed but still copies its own files.
                TimeElapsed = string.Empty;
                TimeRemaining = string.Empty;
                MessageStatus = Constants.CopyFailed;
                _isBurningCompleted = false;

                if (isCommandline)
                {
                    // Re-reads the selected drive to tell an unplugged key from other failures. A
                    // DriveDetectionError or USBUnplugged status afterwards is reported as
                    // USBUnplugged.
                    USBDeviceInfo usbKey = new USBDeviceInfo(ConsoleSelectedUSB.DriveLetter);

                    GetDiskInformation(usbKey);

                    if (MessageStatus == Constants.DriveDetectionError || MessageStatus == Constants.USBUnplugged)
                        MessageStatus = Constants.USBUnplugged;

                }

                if (Constants.IsExtensiveLog)
                    Logger.LogException("Unable to extract files to directory", e1);
                Logger.Log("Unable to extract files to directory");

                if (!isCommandline)
                {
                    if (e != null)
                        e.Cancel = true;
                    copyBackgroundWorker.CancelAsync();
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                     {
                         MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                         // The stack trace of the failure is sent as the progress detail.
                         SendProgresstoDDS(Constants.Copyfile, e1.StackTrace, "Copy file");
                         Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
                         IsCreateUSBEnable = true;
                         mainVM.IsLoaderVisible = "Hidden";
                         mainVM.IsMessageFlyoutVisible = true;
                         ResetStatusProperties();
                     }));
                }
            }
        }

        /// <summary>
        /// Method to append directory to the given path
        /// </summary>
        public void AppendDirectory(string path)
        {
            // Checks createUSBWorker, not the worker passed to ExtractDirectory. On cancellation
            // the folder is not created, and the caller carries on to its own checks.
            if (createUSBWorker.CancellationPending == true)
            {
                ResetStatusProperties();
                return;
            }

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch (DirectoryNotFoundException e)
            {
                // Only the parent folder is created on this path. The requested folder itself is
                // not retried in this call.
                if (Constants.IsExtensiveLog)
                    Logger.LogException("Directory not found exception", e);
                Logger.Log("Directory not found exception");
                AppendDirectory(Path.GetDirectoryName(path));
            }
            catch (PathTooLongException e)
            {
                // Falls back to the parent folder in the same way as the not-found case.
                if (Constants.IsExtensiveLog)
                    Logger.LogException("Directory path too long exception", e);
                Logger.Log("Directory path too long exception");
                AppendDirectory(Path.GetDirectoryName(path));
            }
            catch (FileNotFoundException)
            {
                // The exception is swallowed whatever MessageStatus holds, because the method ends
                // after the catch either way.
                if (MessageStatus == Constants.USBUnplugged)
                    return;
            }
        }

        /// <summary>
        /// Method which searches for file count in an iso
        /// </summary>
        private void DirSearch(string sDir, bool isFileCount)
        {
            try
            {
                // Only the first call, with isFileCount false, resets _counter, to the number of
                // top-level files. Nested calls receive true and only add to it. For example, 3
                // root files, 2 in A and 4 in A\B count as 9.
                if (!isFileCount)
                {
                    _counter = Directory.GetFiles(sDir).Count();
                    isFileCount = true;
                }
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    // Folders whose path contains "System Volume Information" are neither counted
                    // nor searched.
                    if (!d.Contains("System Volume Information"))
                    {
                        foreach (string f in Directory.GetFiles(d, "*"))
                        {
                            if (!f.Contains("System Volume Information"))
                            {
                                _counter = _counter + 1;
                            }
                        }
                        // Each folder's files are counted by its parent's loop before recursing,
                        // so no file is counted twice.
                        DirSearch(d, isFileCount);
                    }
                }
            }
            catch (Exception e)
            {
                // An error stops only the current level. The count gathered so far stays in
                // _counter, and the caller continues with its next folder.
                if (Constants.IsExtensiveLog)
                    Logger.LogException("File/Directory search Error", e);
                Logger.Log("File/Directory search Error");
            }


        }

        /// <summary>
        /// Method to get the list of duplicate files based on checksum to perform necessary action 
        /// </summary>
        private void GetDuplicateFileList()
        {
            // The new instance is replaced at once, so Recovery ends up referring to
            // objDDM.Recovery.
            Recovery = new Recovery();
            Recovery = objDDM.Recovery;
            // Keeps the first entry for each Name and CopyPath pair. Entries without content lists
            // become entries whose Name and CopyPath are both the combined path.
            List<File> distinctFiles = Recovery.FileList.GroupBy(i => new { i.Name, i.CopyPath }).Select(g => g.First()).ToList();
            List<File> checkEntries = distinctFiles.Where(x => x.FileContentList.Count == 0).ToList().Select(m => new File { Name = System.IO.Path.Combine(m.CopyPath, m.Name), CopyPath = System.IO.Path.Combine(m.CopyPath, m.Name), ISOLevelMD5 = m.ISOLevelMD5, CheckSHA = m.CheckSHA }).ToList();
            // Drawn from the full list, not the distinct one, so a repeated file with contents
            // adds its content entries once per repeat.
            List<File> filesWithContents = Recovery.FileList.Where(x => x.FileContentList.Count > 0).ToList();
            foreach (File item in filesWithContents)
            {
                // A leading "." is stripped from CopyPath only. For example, ".\\boot\\a.efi"
                // gives CopyPath "\\boot\\a.efi" while Name keeps the dot.
                checkEntries.AddRange(item.FileContentList.Select(p => new File { Name = p.Path, CopyPath = p.Path.StartsWith(".") ? p.Path.Substring(1) : p.Path, ISOLevelMD5 = p.MD5, CheckSHA = p.CheckSHA }));

            }

            checkEntries.AddRange(Recovery.ManualFileList.Select(m => new File { Name = System.IO.Path.Combine(m.Copypath, m.Name), CopyPath = System.IO.Path.Combine(m.Copypath, m.Name), ISOLevelMD5 = m.ISOLevelMD5, CheckSHA = m.CheckSha }));
            // Keeps every entry whose CopyPath occurs at least twice, using exact, case-sensitive
            // matching. For example, three "\\a" entries and one "\\b" leave the three "\\a"
            // entries.
            DuplicateList = checkEntries.ToList().GroupBy(m => m.CopyPath).Where(x => x.Skip(1).Any()).SelectMany(g => g).ToList();
        }

        /// <summary>
        /// Method to validate duplicate entries based on checksum and prepared a list to copy
        /// </summary>
        private bool ValidateDuplicateEntry(string path, string ValidateSource)
        {
            string hashValue = string.Empty;
            bool IsValidationSuccess = false;
            USBRecoveryCreator.Model.File fileItem = null;

            // The source root and the relative path are joined by plain concatenation.
            string TargetPath = ValidateSource + path;

            // Normal mode visits every DuplicateList entry whose CopyPath is a substring of
            // TargetPath. The result becomes true as soon as any entry matches and is never reset
            // by a later failure.
            if (IsMETAFileValidation == false)
            {
                for (int i = 0; i < DuplicateList.Count; i++)
                {
                    fileItem = DuplicateList[i];
                    if (TargetPath.Contains(fileItem.CopyPath))
                    {
                        if (DuplicateList[i].IsSelected == false)
                        {
                            // ISOLevelMD5 may hold an MD5, SHA-256 or CRC value, so the hashes are
                            // tried in that order. The file is hashed again for each matching
                            // entry.
                            hashValue = md5Cyrpto.GetFileMD5Hash(TargetPath);

                            if (hashValue == fileItem.ISOLevelMD5)
                            {
                                // Marks as selected every entry whose CopyPath equals path
                                // exactly, so later calls for that path succeed without hashing.
                                DuplicateList.Where(x => x.CopyPath == path).ToList().ForEach(y => y.IsSelected = true);
                                IsValidationSuccess = true;
                                continue;
                            }
                            else
                            {
                                hashValue = sha256.sha256_hash(TargetPath);
                                if (hashValue == fileItem.ISOLevelMD5)
                                {
                                    DuplicateList.Where(x => x.CopyPath == path).ToList().ForEach(y => y.IsSelected = true);
                                    IsValidationSuccess = true;
                                    continue;
                                }
                                else
                                {
                                    hashValue = md5Cyrpto.GenerateCRCHash(TargetPath);
                                    if (hashValue == fileItem.ISOLevelMD5)
                                    {
                                        DuplicateList.Where(x => x.CopyPath == path).ToList().ForEach(y => y.IsSelected = true);
                                        IsValidationSuccess = true;
                                        continue;
                                    }
                                    else
                                    {
                                        // Logs the CRC value, the last hash computed.
                                        Logger.Log("Validataion failed for " + hashValue);

                                    }
                                }
                            }
                        }
                        else
                        {
                            // An entry already selected by an earlier match counts as success.
                            IsValidationSuccess = true;
                            continue;
                        }
                    }
                }
            }

            else
            {
                // Metadata mode hashes the file once per algorithm and accepts a match against any
                // entry in the whole list, stopping at the first algorithm that matches.
                hashValue = md5Cyrpto.GetFileMD5Hash(TargetPath);
                if (DuplicateList.Where(m => m.ISOLevelMD5 == hashValue).FirstOrDefault() != null)
                {
                    // On a match, every entry whose CopyPath contains path is removed from
                    // DuplicateList.
                    DuplicateList.RemoveAll(m => m.CopyPath.Contains(path));
                    IsValidationSuccess = true;
                    return IsValidationSuccess;
                }
                else
                {
                    hashValue = sha256.sha256_hash(TargetPath);
                    if (DuplicateList.Where(m => m.ISOLevelMD5 == hashValue).FirstOrDefault() != null)
                    {
                        DuplicateList.RemoveAll(m => m.CopyPath.Contains(path));
                        IsValidationSuccess = true;
                        return IsValidationSuccess;
                    }
                    else
                    {
                        hashValue = md5Cyrpto.GenerateCRCHash(TargetPath);
                        if (DuplicateList.Where(m => m.ISOLevelMD5 == hashValue).FirstOrDefault() != null)
                        {
                            DuplicateList.RemoveAll(m => m.CopyPath.Contains(path));
                            IsValidationSuccess = true;

                        }
                        else
                        {
                            Logger.Log("Validataion failed for " + hashValue);

                        }

                    }
                }
            }

            // Returns false when no hash matched, and also in normal mode when no entry's CopyPath
            // is found in TargetPath.
            return IsValidationSuccess;
        }
        #endregion
    }
}
