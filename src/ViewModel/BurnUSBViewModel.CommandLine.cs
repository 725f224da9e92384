/*
 * Runs the command-line modes of the recovery USB tool. A single method reads switch-style
 * arguments, loads a META or INI description, checks the target drive, and then partitions,
 * formats, copies or runs checksum validation, depending on the operation name. Each helper
 * reports back through the shared MessageStatus field, so after every call the method compares
 * that string with known failure constants and treats any other value as success. Failures only
 * ever set returnCode to Failure. Each case ends by queuing a dispatcher callback that presses
 * Enter and shuts the WPF application down with returnCode as the exit code. Optional /w: and /l:
 * switches change the work folder and turn on a command log, which is framed by separator lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using File = System.IO.File;
using DiscUtils;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel
    {
        /// <summary>
        /// Partitioning and burning files into USB drive directly through Command Prompt
        /// </summary>
        /// <param name="operation">type of request from command prompt</param>
        /// <param name="args">Command prompt input parameters</param>
        /// <param name="e">DoWorkEventArgs type of event arg</param>
        public void BurnUSBCommandLine (string operation, string[] args, DoWorkEventArgs e)
        {
            // Everything runs inside one try. An ArgumentException and any other exception each
            // have their own catch, and both also queue the shutdown with a Failure exit code.
            // Without them, an error would skip the shutdown that each case queues at its end.
            try
            {
                // Set before any helper is called, so every helper invoked below already sees the
                // command-line flag. The method never clears it.
                isCommandline = true;
                
                // Starts from the full path of the running executable. The next line cuts it down
                // to its folder, which becomes the default base for relative META, INI and image
                // names.
                assemblyPath = Assembly.GetExecutingAssembly().Location;
                // Keeps the text before the last backslash, so "C:\Tools\Creator.exe" becomes
                // "C:\Tools". A location with no backslash gives LastIndexOf -1, and Substring
                // then throws ArgumentOutOfRangeException. That exception derives from
                // ArgumentException, so the first catch below handles it.
                assemblyPath = assemblyPath.Substring(0, assemblyPath.LastIndexOf('\\'));

                int workFolderArgIndex = 0;
                int logArgIndex = 0;

                // FindIndex returns the first argument that contains "/w:" anywhere, matched
                // case-insensitively through ToLower, or -1 when none does. This switch can appear
                // at any position, unlike the description file and target drive, which are read
                // from args[0] and args[1].
                workFolderArgIndex = Array.FindIndex(args, x => x.ToLower().Contains("/w:"));

                if (workFolderArgIndex >= 0)
                {
                    // Splitting on "/w:" and dropping empty pieces leaves the folder as the first
                    // piece, so "/W:D:\Work" yields "d:\work". The value comes out lowercased. An
                    // argument of just "/w:" gives an empty array, and the index below throws
                    // IndexOutOfRangeException, which the general catch handles.
                    var workFolderParts = args[workFolderArgIndex].ToLower().Split(new string[] { "/w:" }, StringSplitOptions.RemoveEmptyEntries);
                    // Replaces the executable folder. This happens before the log switch is read,
                    // so a bare log file name given with /l: is placed in this work folder rather
                    // than next to the executable.
                    assemblyPath = workFolderParts[0];
                }

                // Looks for the log switch the same way as the work-folder switch: the first
                // argument containing "/l:" wins, and -1 means no command log is written.
                logArgIndex = Array.FindIndex(args, x => x.ToLower().Contains("/l:"));

                if (logArgIndex >= 0)
                {
                    // createLog controls every LogCommandStatements call below and the closing
                    // separator in the finally block. Nothing in this method sets it back to
                    // false.
                    createLog = true;

                    // Same split as the work folder, giving a lowercased log target as the first
                    // piece. A bare "/l:" leaves the array empty, and the index below throws.
                    var logPath = args[logArgIndex].ToLower().Split(new string[] { "/l:" }, StringSplitOptions.RemoveEmptyEntries);

                    // A backslash means a path was given rather than a bare name, so the text is
                    // split into directory and file name. A name without one is placed in the work
                    // folder.
                    if (logPath[0].LastIndexOf('\\') > -1)
                    {
                        // Keeps the full path as given, so "/l:c:\logs\run.txt" gives logFilePath
                        // "c:\logs\run.txt".
                        logFilePath = logPath[0];
                        // Directory part: everything before the last backslash, here "c:\logs".
                        // The logger receives directory and name as separate arguments.
                        logAssemblyPath = logFilePath.Substring(0, logFilePath.LastIndexOf('\\'));
                        // The start is the last backslash plus one, and the length is the total
                        // length minus that index minus one. For "c:\logs\run.txt" (15 characters,
                        // last backslash at index 7) that is start 8 and length 7, giving
                        // "run.txt".
                        logFileName = logFilePath.Substring(logFilePath.LastIndexOf('\\') + 1, logFilePath.Length - logFilePath.LastIndexOf('\\') - 1);
                    }
                    else
                    {
                        // A bare name such as "run.txt" takes the current assemblyPath as its
                        // folder. That is the /w: folder if one was given, because that switch was
                        // parsed first.
                        logAssemblyPath = assemblyPath;
                        // Path.Combine joins folder and name, so "d:\work" and "run.txt" give
                        // "d:\work\run.txt".
                        logFilePath = System.IO.Path.Combine(logAssemblyPath, logPath[0]);
                        // The bare name is already the file name, so it is stored unchanged.
                        logFileName = logPath[0];
                    }
                    // Opening separator. The finally block writes the same line when the method
                    // ends, so each run's entries sit between two separators in the log file.
                    Logger.LogCommandStatements("================================", logAssemblyPath, logFileName, true);
                }

                // Reads the FileVersion string from the executable's version resource. It is used
                // only in the log header written just below.
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                // Only the console banner depends on the operation here. ValidateUSB gets its own
                // wording, and every other operation shares the creator banner.
                if (operation == "ValidateUSB")
                    Console.WriteLine("Validating Recovery USB key process started" + "\n");
                else
                    Console.WriteLine("Evritra USB Recovery Creator process started" + "\n");

                // Header line with the version, written only when a log was requested. It follows
                // the separator, so it is the first real entry of the run.
                if (createLog)
                    Logger.LogCommandStatements("EVRITRA USB Recovery Creator:v" + version, logAssemblyPath, logFileName, false);

                // The operation string must match a case label exactly, because a switch on a
                // string compares ordinally and case-sensitively. Any other value runs no case and
                // queues no shutdown; only the finally block's separator follows.
                switch (operation)
                {
                    // Full creation from a META file: load the description, identify the drive,
                    // check its size, then take either the older ISO-validation route or the newer
                    // MD5/CRC route. Both routes end in partition, format and copy.
                    case "FullMETA":

                        // args[0] must be the "/m:" switch, because the position is fixed here.
                        // "/m:Rec.meta" becomes "rec.meta" after lowercasing and splitting.
                        var METAFile = args[0].ToLower().Split(new string[] { "/m:" }, StringSplitOptions.RemoveEmptyEntries);
                        // Path.Combine puts a relative name under the work folder. A rooted value
                        // such as "d:\x.meta" is returned unchanged, so an absolute path also
                        // works.
                        FilePath = System.IO.Path.Combine(assemblyPath, METAFile[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB key creation using META file:" + METAFile[0], logAssemblyPath, logFileName, false);

                        // Takes no argument and uses FilePath, which is why FilePath is assigned
                        // first. The checks right after read objDDM and MessageStatus to decide
                        // whether the description loaded.
                        GetRecoveryInfo();

                        // First load failure: a message was set and no model object exists. The
                        // message is shown as is, without formatting, and nothing touches the
                        // drive.
                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            // Marks the run as failed. The exit code is applied only when the
                            // queued shutdown at the end of the case runs.
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            // Printed after logging, so the console and the log carry the same
                            // text.
                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery == null)
                        {
                            // Second load failure: a model exists but has no Recovery part. Later
                            // steps read objDDM.Recovery.PartitionList, so the run stops here.
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] must be the "/t:" switch with the drive letter, so "/T:E"
                            // yields "e". Only the first piece after the split is used.
                            var strDriveId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            // The letter plus Constants.COLON, for example "e" with the colon
                            // constant appended, identifies the target drive for the device
                            // lookup.
                            var usbInfo = new USBDeviceInfo(strDriveId[0] + Constants.COLON);

                            // Stored in the shared field before GetDiskInformation runs, so the
                            // letter is already in place when that helper and the later steps are
                            // called.
                            cmdDriveLetter = strDriveId[0];
                            // The outcome is read from two shared fields afterwards:
                            // ConsoleSelectedUSB with a DriveID means the drive was accepted, and
                            // otherwise MessageStatus may carry the reason.
                            GetDiskInformation(usbInfo);

                            // Both the object and its DriveID must be present. A half-filled
                            // result falls to the drive-error branch below.
                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                // Copied into SelectedUSB before the size check and before
                                // CleanMBR, PartitionUSB, FormatUSB and CopyFiles, none of which
                                // takes a drive argument of its own.
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                    // IsNewMetaFile is a shared flag that this method reads but
                                    // does not set. It chooses between the older ISO check and the
                                    // newer per-file MD5/CRC check.
                                    if (!IsNewMetaFile)
                                    {
                                        #region old Functionality of Download ISO files and extraction of ISO files
                                        // The ISO images must validate before the drive is
                                        // touched. On failure, nothing is cleaned, partitioned or
                                        // formatted.
                                        if (!ValidateISOImages(objDDM.Recovery, e))
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("Recovery files are validated", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);
                                            }

                                            // Goes to the general application log, not the command
                                            // log, so it is written whether or not /l: was given.
                                            Logger.Log("Download Started.");

                                            // CleanMBR runs right before partitioning, so the old
                                            // layout is cleared only after every check has passed.
                                            // The same order is used in all creating and
                                            // partitioning cases.
                                            CleanMBR();
                                            // A fresh worker is created for this run. The same
                                            // instance is then passed to PartitionUSB, FormatUSB
                                            // and CopyFiles.
                                            createUSBWorker = new BackgroundWorker();

                                            // Runs inline on the calling thread, and its result is
                                            // read back from MessageStatus right after it returns.
                                            PartitionUSB(createUSBWorker, e);

                                            // Only these five messages count as a partition
                                            // failure. Any other value, including an empty string,
                                            // lets formatting start, so a new failure message from
                                            // PartitionUSB also has to be added to this list.
                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                        MessageStatus == Constants.PartitionFailed ||
                                                        MessageStatus == Constants.InsufficientUSBStorage ||
                                                        MessageStatus == Constants.USBUnplugged ||
                                                        MessageStatus == Constants.NoActivePartition)
                                            {
                                                returnCode = (int)applicationExitCode.Failure;

                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                // The leading newline moves the message off a
                                                // progress line the steps may have left on the
                                                // console.
                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (createLog)
                                                {
                                                    Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                                    Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                                }

                                                // Formatting starts only after partitioning passed
                                                // the check above. It uses the same worker and event
                                                // args as the partition step.
                                                FormatUSB(createUSBWorker, e);

                                                // Only a failed format or a removed drive stops the
                                                // run here. Any other status counts as formatted,
                                                // and copying begins.
                                                if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                                {
                                                    returnCode = (int)applicationExitCode.Failure;

                                                    if (createLog)
                                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                }
                                                else
                                                {
                                                    if (createLog)
                                                    {
                                                        Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                        Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                                    }

                                                    // Copies or extracts the recovery content into the
                                                    // new partitions. Its failure modes are told apart
                                                    // by the exact MessageStatus values checked next.
                                                    CopyFiles(createUSBWorker, e);

                                                    // A removed drive is checked on its own first. The
                                                    // output matches the other failures, and the exit
                                                    // code is Failure.
                                                    if (MessageStatus == Constants.USBUnplugged)
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;
                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else if (MessageStatus == Constants.ISOFilenotFound ||
                                                            MessageStatus == Constants.ISOFilenotFoundwithEXE ||
                                                            MessageStatus == Constants.CopyFailed ||
                                                            MessageStatus == Constants.CorruptedISO ||
                                                            MessageStatus == Constants.EmptyISO ||
                                                            MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                            MessageStatus == "Failed to extract Recovery file." ||
                                                            MessageStatus == "Failed to extract file: {0}")
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        // Success path: every step returned a status outside
                                                        // the failure lists. The exit code stays at whatever
                                                        // returnCode held before, because this method never
                                                        // sets a success value.
                                                        if (createLog)
                                                        {
                                                            Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                            Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                        }
                                                        Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                                    }
                                                }
                                            }
                                        }
                                        #endregion old Functionality
                                    }
                                    else
                                    {
                                        #region new functionality of MD5/CRC Files check
                                        // Newer route: instead of validating whole ISO images,
                                        // each file listed in the META description is checked by
                                        // MD5/CRC before the drive is changed.
                                        if (createLog)
                                            Logger.LogCommandStatements("Validating META file", logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n Validating META file");

                                        // Set right before the validation call, so that the helper
                                        // already sees it set.
                                        IsMETAFileValidation = true;
                                        // Results come back in MessageStatus for fatal conditions
                                        // and in DistinctLSTList for the per-file outcomes
                                        // examined below.
                                        ValidateUSBKeyorMETAFileForMD5orCRC(createUSBWorker, e);

                                        // A removed drive or an empty key stops the run before any
                                        // per-file results are looked at.
                                        if (MessageStatus == Constants.USBUnplugged || MessageStatus == "Selected USB key is empty.")
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (MessageStatus == Constants.NoActivePartition)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (DistinctLSTList.Count >= 0)
                                        {
                                            if (MessageStatus == Constants.USBUnplugged)
                                            {
                                                returnCode = (int)applicationExitCode.Failure;
                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                // Keeps only entries whose IsFileLevelMD5Valid is
                                                // exactly "Invalid" or "Missing". Any other value,
                                                // including null, counts as passed. The list
                                                // replaces the shared ErrorFileList.
                                                ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());
                                                // A single bad or missing file fails the whole run,
                                                // and the drive is neither partitioned nor
                                                // formatted.
                                                if (ErrorFileList.Count > 0)
                                                {
                                                    returnCode = (int)applicationExitCode.Failure;
                                                    Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:");
                                                    if (createLog)
                                                    {
                                                        Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:", logAssemblyPath, logFileName, true);
                                                        Logger.LogCommandStatements("List of Invalid Files", logAssemblyPath, logFileName, true);
                                                    }
                                                    // One line per failed file, such as "boot.wim -
                                                    // Missing", goes to the console and, when enabled,
                                                    // to the log.
                                                    foreach (var item in ErrorFileList)
                                                    {
                                                        string errorLine = item.Name + " - " + item.IsFileLevelMD5Valid;

                                                        Console.WriteLine(errorLine);
                                                        if (createLog)
                                                            Logger.LogCommandStatements(errorLine, logAssemblyPath, logFileName, false);
                                                    }
                                                }
                                                else
                                                {
                                                    Console.WriteLine("\nSuccessfully Validated META file");
                                                    if (createLog)
                                                        Logger.LogCommandStatements("Successfully Validated META file", logAssemblyPath, logFileName, false);

                                                    // Set only after every listed file passed its
                                                    // checksum, and before the partition chain starts.
                                                    isISOValid = true;
                                                    if (createLog)
                                                        Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);

                                                    // From here the sequence matches the older route:
                                                    // clean, new worker, partition, format, copy, each
                                                    // gated by its own MessageStatus check.
                                                    CleanMBR();
                                                    createUSBWorker = new BackgroundWorker();

                                                    PartitionUSB(createUSBWorker, e);

                                                    // The same five partition failure messages as in the
                                                    // older route. Anything else lets formatting start.
                                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                                MessageStatus == Constants.PartitionFailed ||
                                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                                MessageStatus == Constants.USBUnplugged ||
                                                                MessageStatus == Constants.NoActivePartition)
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        if (createLog)
                                                        {
                                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                                        }

                                                        FormatUSB(createUSBWorker, e);

                                                        // Only a failed format or a removed drive stops the
                                                        // run before copying.
                                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                                        {
                                                            returnCode = (int)applicationExitCode.Failure;

                                                            if (createLog)
                                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                        }
                                                        else
                                                        {
                                                            if (createLog)
                                                            {
                                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                                Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                                            }

                                                            CopyFiles(createUSBWorker, e);

                                                            // This list puts USBUnplugged together with the copy
                                                            // and extraction failures in a single branch, while
                                                            // the older route checks it separately. The output
                                                            // is the same.
                                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                                                MessageStatus == Constants.ISOFilenotFoundwithEXE ||
                                                                                MessageStatus == Constants.CopyFailed ||
                                                                                MessageStatus == Constants.USBUnplugged ||
                                                                                MessageStatus == Constants.CorruptedISO ||
                                                                                MessageStatus == Constants.EmptyISO ||
                                                                                MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                                                MessageStatus == "Failed to extract Recovery file." ||
                                                                                MessageStatus == "Failed to extract file: {0}")
                                                            {
                                                                returnCode = (int)applicationExitCode.Failure;
                                                                if (createLog)
                                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                            }
                                                            else
                                                            {
                                                                if (createLog)
                                                                {
                                                                    Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                                    Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                                }
                                                                // The carriage return moves back to the start of the
                                                                // console line, so "Copying ...100%" overwrites the
                                                                // last progress text before the success line.
                                                                Console.Write("\rCopying ...100%");
                                                                Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                else
                                {
                                    // The size check failed. MessageStatus, now holding the size
                                    // message, gets partitionSizeTotal plus " GB " in its {0}; a
                                    // total of 32 would read "32 GB ".
                                    returnCode = (int)applicationExitCode.Failure;

                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                // Only these two drive messages mark the run as failed, and both
                                // print the InvalidUSBDrive text. Any other non-empty status ends
                                // the case without a console message and leaves returnCode
                                // unchanged.
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }

                        // BeginInvoke only queues the delegate on the application's dispatcher and
                        // returns at once. The shutdown runs later, on the dispatcher's thread,
                        // with whatever returnCode holds at that time.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Sends an Enter keystroke to the active window before the application
                            // exits.
                            SendKeys.SendWait("{ENTER}");
                            // Application.Shutdown(int) ends the WPF application and uses the
                            // value as the process exit code, so returnCode is what a calling
                            // script sees.
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Partition-only run from a META file: the same loading, drive and size checks
                    // as full creation, then clean, partition and format, with no file copy.
                    case "PartitionMETA":

                        // Set before GetRecoveryInfo and the partition steps, so every helper
                        // called in this case sees the partition-only flag.
                        isPartitionOnly = true;
                        // As in the other META cases, args[0] must be the "/m:" switch, lowercased
                        // and split to get the name.
                        var partitionMetaFiles = args[0].ToLower().Split(new string[] { "/m:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, partitionMetaFiles[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB Partition using META file:" + partitionMetaFiles[0], logAssemblyPath, logFileName, false);

                        // Uses the FilePath assigned just above. The following checks again read
                        // objDDM and MessageStatus.
                        GetRecoveryInfo();

                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] must be the "/t:" drive switch, as in full creation.
                            var strDriveId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(strDriveId[0] + Constants.COLON);

                            cmdDriveLetter = strDriveId[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // Same size check as full creation: the partitions listed in the
                                // description must fit the drive's reported size.
                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                    {
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);
                                        Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);
                                    }

                                    // No checksum or ISO validation happens in this case. Cleaning
                                    // starts as soon as the size check passes.
                                    CleanMBR();
                                    createUSBWorker = new BackgroundWorker();

                                    PartitionUSB(createUSBWorker, e);

                                    // Same partition failure list as the creating cases.
                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.PartitionFailed ||
                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;

                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                        }

                                        FormatUSB(createUSBWorker, e);

                                        // A failed format or a removed drive ends the run with
                                        // Failure.
                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements(Constants.SuccessfullyPartitioned, logAssemblyPath, logFileName, false);
                                            }
                                            // Prints the partition success text unless the status
                                            // is USBUnplugged, in which case the status is printed
                                            // instead.
                                            if (MessageStatus != Constants.USBUnplugged)
                                                Console.WriteLine("\n" + Constants.SuccessfullyPartitioned);
                                            else
                                                Console.WriteLine("\n" + MessageStatus);
                                        }
                                    }
                                }
                                else
                                {
                                    // Size failure, reported with the total partition size in the
                                    // message's {0}.
                                    returnCode = (int)applicationExitCode.Failure;

                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }

                        // Queues the Enter keystroke and shutdown with the final returnCode, as at
                        // the end of every case.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Validation only: checks the recovery files described by a META file and
                    // never reads a target drive. Only args[0] is needed.
                    case "ValidateMETA":

                        var valMetaFile = args[0].ToLower().Split(new string[] { "/m:" }, StringSplitOptions.RemoveEmptyEntries);
                        // Relative names resolve under the work folder. A rooted value is kept as
                        // given.
                        FilePath = System.IO.Path.Combine(assemblyPath, valMetaFile[0]);

                        // Both flags are set before GetRecoveryInfo, so loading already sees a
                        // validation-only run. Nothing here writes to a USB drive.
                        isOnlyValidation = true;
                        IsMETAFileValidation = true;
                        GetRecoveryInfo();

                        if (createLog)
                            Logger.LogCommandStatements("Validate Recovery file using META file:" + valMetaFile[0], logAssemblyPath, logFileName, false);

                        // Same two load-failure checks as the creating cases.
                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            if (createLog)
                                Logger.LogCommandStatements("Validating Recovery files with respect to MD5/CRC values", logAssemblyPath, logFileName, false);

                            // The older route validates whole images with ValidateISOImages. The
                            // newer one checks each listed file's MD5/CRC.
                            if (!IsNewMetaFile)
                            {
                                // Returns true when every image validated. On false, MessageStatus
                                // carries the reason, formatted with fileName.
                                if (ValidateISOImages(objDDM.Recovery, e))
                                {
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.SuccessfullyISOValidated, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.SuccessfullyISOValidated);
                                }
                                else
                                {
                                    returnCode = (int)applicationExitCode.Failure;

                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else
                            {
                                // Created before the validation call because the helper takes a
                                // worker. No partition or copy step follows in this case.
                                createUSBWorker = new BackgroundWorker();

                                if (createLog)
                                    Logger.LogCommandStatements("Validating META file", logAssemblyPath, logFileName, false);

                                Console.WriteLine("\n Validating META file");

                                // Already set before loading. Setting it again here leaves it true
                                // for the validation helper.
                                IsMETAFileValidation = true;
                                ValidateUSBKeyorMETAFileForMD5orCRC(createUSBWorker, e);

                                // A removed drive or an empty key ends validation with Failure
                                // before the per-file results are read.
                                if (MessageStatus == Constants.USBUnplugged || MessageStatus == "Selected USB key is empty.")
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (MessageStatus == Constants.NoActivePartition)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (DistinctLSTList.Count >= 0)
                                {
                                    if (MessageStatus == Constants.USBUnplugged)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        // Same filter as full creation: entries marked "Invalid"
                                        // or "Missing" make up the error list.
                                        ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());
                                        if (ErrorFileList.Count > 0)
                                        {
                                            // Any listed failure sets the exit code to Failure.
                                            // Each file is then printed with its status.
                                            returnCode = (int)applicationExitCode.Failure;
                                            Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:");
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:", logAssemblyPath, logFileName, true);
                                                Logger.LogCommandStatements("List of Invalid Files", logAssemblyPath, logFileName, true);
                                            }
                                            foreach (var item in ErrorFileList)
                                            {
                                                string errorLine = item.Name + " - " + item.IsFileLevelMD5Valid;

                                                Console.WriteLine(errorLine);
                                                if (createLog)
                                                    Logger.LogCommandStatements(errorLine, logAssemblyPath, logFileName, false);
                                            }
                                        }
                                        else
                                        {
                                            // With no failed entries, only the success line is
                                            // written. returnCode keeps its earlier value.
                                            Console.WriteLine("\nSuccessfully Validated META file");
                                            if (createLog)
                                                Logger.LogCommandStatements("Successfully Validated META file", logAssemblyPath, logFileName, false);
                                        }
                                    }
                                }
                            }
                        }

                        // Queues the same Enter-and-shutdown callback, so the exit code reflects
                        // the validation result.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Creation from a META file without the ISO or MD5/CRC validation steps: after
                    // the size check it goes straight to clean, partition, format and copy.
                    // IsNewMetaFile is not consulted.
                    case "CreateMETA":

                        // As elsewhere, args[0] must be the "/m:" switch.
                        var createMETAFile = args[0].ToLower().Split(new string[] { "/m:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, createMETAFile[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB creation using META file:" + createMETAFile[0], logAssemblyPath, logFileName, false);

                        // Loads the description from FilePath, so that field must already be set.
                        GetRecoveryInfo();

                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] gives the drive letter: "/t:F" yields "f", and the colon
                            // constant is appended.
                            var usbId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbId[0] + Constants.COLON);

                            cmdDriveLetter = usbId[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // The last check before the drive is changed. A false result
                                // prints the size message and stops.
                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                    {
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);
                                        Logger.LogCommandStatements("Validating Recovery files with respect to MD5/CRC values", logAssemblyPath, logFileName, false);
                                    }
                                    // Cleaning follows directly after the size check. The log
                                    // entry before it names checksum validation, but no validation
                                    // call runs in this case.
                                    CleanMBR();
                                    createUSBWorker = new BackgroundWorker();

                                    PartitionUSB(createUSBWorker, e);

                                    // Same partition failure list as the other creating cases.
                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.PartitionFailed ||
                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;

                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                        }

                                        FormatUSB(createUSBWorker, e);

                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                            }

                                            CopyFiles(createUSBWorker, e);

                                            // Copy failures, including a removed drive and the
                                            // literal extraction messages, all end with Failure
                                            // and the formatted message.
                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                                MessageStatus == Constants.ISOFilenotFoundwithEXE ||
                                                                MessageStatus == Constants.CopyFailed ||
                                                                MessageStatus == Constants.USBUnplugged ||
                                                                MessageStatus == Constants.CorruptedISO ||
                                                                MessageStatus == Constants.EmptyISO ||
                                                                MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                                MessageStatus == "Failed to extract Recovery file." ||
                                                                MessageStatus == "Failed to extract file: {0}")
                                            {
                                                returnCode = (int)applicationExitCode.Failure;
                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (createLog)
                                                {
                                                    Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                    Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                }

                                                // Overwrites the current console line with
                                                // "Copying...100%", using the carriage return,
                                                // before the final message.
                                                Console.Write("\rCopying...100%");

                                                Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Size failure, with the total partition size placed into the
                                    // message.
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }

                        // Queues the closing Enter keystroke and shutdown.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Writes one image file onto the drive without a META or INI description.
                    // args[0] names the file with "/d:", and args[1] names the drive.
                    case "SinglePartition":

                        var isoFile = args[0].ToLower().Split(new string[] { "/d:" }, StringSplitOptions.RemoveEmptyEntries);
                        // The only place in this method that sets fileName. Messages formatted
                        // later with fileName therefore show this image name.
                        fileName = isoFile[0];
                        // The image path is resolved under the work folder, or kept as given when
                        // rooted.
                        FilePath = System.IO.Path.Combine(assemblyPath, fileName);

                        if (createLog)
                            Logger.LogCommandStatements("Single Partitioned Recovery USB creation:", logAssemblyPath, logFileName, false);

                        // A missing image is reported at once with ISOFilenotFoundwithEXE, and the
                        // drive is never looked up.
                        if (File.Exists(FilePath))
                        {
                            var usbId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbId[0] + Constants.COLON);

                            cmdDriveLetter = usbId[0];
                            // The drive is resolved the same way as in the description-based
                            // cases, with the result read from ConsoleSelectedUSB and
                            // MessageStatus.
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // FileInfo on the same combined path gives the image length in
                                // bytes for the size comparison.
                                FileInfo fileInfo = new FileInfo(Path.Combine(assemblyPath, fileName));
                                // TryParse uses the current culture. If USBSize does not parse,
                                // usbSize stays 0, and any non-empty image then fails the size
                                // check.
                                double.TryParse(SelectedUSB.USBSize, out double usbSize);
                                // The drive size is cut to whole gigabytes before multiplying, so
                                // 14.6 becomes 14, and 14 times FileSizeInBytes.Gigabyte is the
                                // limit. An image exactly at that limit still passes.
                                if (fileInfo.Length <= (((long)usbSize) * (int)FileSizeInBytes.Gigabyte))
                                {
                                    if (createLog)
                                    {
                                        Logger.LogCommandStatements("Validated USB size with respect to file size", logAssemblyPath, logFileName, false);
                                        Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);
                                    }

                                    // As in the other cases, the old layout is cleared only after
                                    // the file and size checks succeed.
                                    CleanMBR();
                                    createUSBWorker = new BackgroundWorker();

                                    // A single-partition helper replaces PartitionUSB. It takes no
                                    // worker or event args.
                                    SinglePartitionUSB();

                                    // The same partition failures minus NoActivePartition. Only
                                    // these four messages stop the run here.
                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                    MessageStatus == Constants.PartitionFailed ||
                                                    MessageStatus == Constants.InsufficientUSBStorage ||
                                                    MessageStatus == Constants.USBUnplugged)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                        }

                                        // Formats the single partition. Its status is checked the
                                        // same way as FormatUSB's.
                                        SinglePartitionUSBFormat();

                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                            }

                                            // Copies the image, given as folder plus fileName,
                                            // using the worker and event args. Its result is read
                                            // from MessageStatus.
                                            SinglePartitionUSBCopyFiles(createUSBWorker, assemblyPath, fileName, e);

                                            // Single-partition copy failures. "Failed to extract
                                            // file: {0}" is not in this list, so that status would
                                            // count as success here.
                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                                MessageStatus == Constants.CopyFailed ||
                                                                MessageStatus == Constants.USBUnplugged ||
                                                                MessageStatus == Constants.CorruptedISO ||
                                                                MessageStatus == Constants.EmptyISO ||
                                                                MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                                MessageStatus == "Failed to extract Recovery file.")
                                            {
                                                returnCode = (int)applicationExitCode.Failure;
                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (createLog)
                                                {
                                                    Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                    Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                }

                                                Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The image is larger than the whole-gigabyte drive size. The
                                    // message gets the image size in GB from ConvertBytetoGB.
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(Constants.InsufficientUSBStorage, ConvertBytetoGB(fileInfo.Length) + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(Constants.InsufficientUSBStorage, ConvertBytetoGB(fileInfo.Length) + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }
                        else
                        {
                            // The image file was not found under the resolved path. The message
                            // names it with the lowercased name from the argument.
                            returnCode = (int)applicationExitCode.Failure;
                            if (createLog)
                                Logger.LogCommandStatements(string.Format(Constants.ISOFilenotFoundwithEXE, isoFile[0], System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                            Console.WriteLine(string.Format(Constants.ISOFilenotFoundwithEXE, isoFile[0], System.Globalization.CultureInfo.InvariantCulture));
                        }

                        // Queues the closing keystroke and shutdown for the single-partition run.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Full creation from an INI file. It follows the META version step for step,
                    // but loads through GetINIInfo and reports a missing image with the
                    // INI-specific message.
                    case "FullINI":

                        // args[0] must be the "/i:" switch: "/i:Setup.ini" yields "setup.ini".
                        var INIFile = args[0].ToLower().Split(new string[] { "/i:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, INIFile[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB creation using INI file:" + INIFile[0], logAssemblyPath, logFileName, false);

                        // Unlike GetRecoveryInfo, this loader takes the path as an argument.
                        // FilePath is still set first for any other code that reads it.
                        GetINIInfo(FilePath);

                        // Load failure with no model object.
                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery.PartitionList.Count <= 0)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] gives the drive letter through "/t:", as in the META cases.
                            var usbIdINI = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbIdINI[0] + Constants.COLON);

                            cmdDriveLetter = usbIdINI[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // The INI's partition list must fit the drive, or the size message
                                // with partitionSizeTotal is printed.
                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                    // The shared IsNewMetaFile flag also chooses the route for INI
                                    // input: ISO validation or per-file MD5/CRC.
                                    if (!IsNewMetaFile)
                                    {
                                        #region old functionality of Download ISO files and Extraction of ISO file for INI file
                                        // All images listed in the INI description must validate
                                        // before any change to the drive.
                                        if (!ValidateISOImages(objDDM.Recovery, e))
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("Recovery files are validated", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);
                                            }

                                            // Cleaning and a fresh worker come right before
                                            // partitioning, after every validation succeeded.
                                            CleanMBR();
                                            createUSBWorker = new BackgroundWorker();

                                            PartitionUSB(createUSBWorker, e);

                                            // Same partition failure list as the META cases.
                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.PartitionFailed ||
                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.NoActivePartition)
                                            {
                                                returnCode = (int)applicationExitCode.Failure;

                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (createLog)
                                                {
                                                    Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                                    Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                                }

                                                // Formatting follows only a successful partition
                                                // step.
                                                FormatUSB(createUSBWorker, e);

                                                if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                                {
                                                    returnCode = (int)applicationExitCode.Failure;

                                                    if (createLog)
                                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                }
                                                else
                                                {
                                                    if (createLog)
                                                    {
                                                        Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                        Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                                    }

                                                    // After copying, missing-image statuses are singled
                                                    // out so they can be reported with the INI wording.
                                                    CopyFiles(createUSBWorker, e);

                                                    // Both missing-image variants are printed with
                                                    // Constants.ISOFilenotFoundwithINI instead of the
                                                    // returned message, with fileName filling its {0}.
                                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                        MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else if (MessageStatus == Constants.CopyFailed ||
                                                            MessageStatus == Constants.USBUnplugged ||
                                                            MessageStatus == Constants.CorruptedISO ||
                                                            MessageStatus == Constants.EmptyISO ||
                                                            MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                            MessageStatus == "Failed to extract Recovery file.")
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else if (MessageStatus == "Failed to extract file: {0}")
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        // Success after every step. The command log records
                                                        // completion and the success text.
                                                        if (createLog)
                                                        {
                                                            Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                            Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                        }
                                                        Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        #region Validation of MD5/CRC and files also its check  INI
                                        // Newer route for INI input: check every listed file's
                                        // MD5/CRC before the drive is partitioned.
                                        if (createLog)
                                            Logger.LogCommandStatements("Validating META file", logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n Validating META file");

                                        // Set before the validation helper runs, as in the META
                                        // version.
                                        IsMETAFileValidation = true;
                                        ValidateUSBKeyorMETAFileForMD5orCRC(createUSBWorker, e);
                                        // A removed drive or an empty key stops the run before the
                                        // per-file results are looked at.
                                        if (MessageStatus == Constants.USBUnplugged || MessageStatus == "Selected USB key is empty.")
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (MessageStatus == Constants.NoActivePartition)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;
                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else if (DistinctLSTList.Count >= 0)
                                        {
                                            if (MessageStatus == Constants.USBUnplugged)
                                            {
                                                returnCode = (int)applicationExitCode.Failure;
                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                // Collects entries marked "Invalid" or "Missing".
                                                // Any such entry blocks partitioning.
                                                ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());
                                                if (ErrorFileList.Count > 0)
                                                {
                                                    returnCode = (int)applicationExitCode.Failure;
                                                    Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:");
                                                    if (createLog)
                                                    {
                                                        Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:", logAssemblyPath, logFileName, true);
                                                        Logger.LogCommandStatements("List of Invalid Files", logAssemblyPath, logFileName, true);
                                                    }
                                                    // One "name - status" line per failed file, on the
                                                    // console and in the log.
                                                    foreach (var item in ErrorFileList)
                                                    {
                                                        string errorLine = item.Name + " - " + item.IsFileLevelMD5Valid;

                                                        Console.WriteLine(errorLine);
                                                        if (createLog)
                                                            Logger.LogCommandStatements(errorLine, logAssemblyPath, logFileName, false);
                                                    }
                                                }
                                                else
                                                {
                                                    Console.WriteLine("\nSuccessfully Validated META file");
                                                    if (createLog)
                                                        Logger.LogCommandStatements("Successfully Validated META file", logAssemblyPath, logFileName, false);

                                                    // Marked valid after the checksums passed, before
                                                    // the partition chain begins.
                                                    isISOValid = true;
                                                    if (createLog)
                                                        Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);

                                                    // From here the steps match the older INI route:
                                                    // clean, partition, format, copy.
                                                    CleanMBR();
                                                    isISOValid = true;
                                                    createUSBWorker = new BackgroundWorker();

                                                    PartitionUSB(createUSBWorker, e);

                                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                                MessageStatus == Constants.PartitionFailed ||
                                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                                MessageStatus == Constants.USBUnplugged ||
                                                                MessageStatus == Constants.NoActivePartition)
                                                    {
                                                        returnCode = (int)applicationExitCode.Failure;

                                                        if (createLog)
                                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        if (createLog)
                                                        {
                                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                                        }

                                                        FormatUSB(createUSBWorker, e);

                                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                                        {
                                                            returnCode = (int)applicationExitCode.Failure;

                                                            if (createLog)
                                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                        }
                                                        else
                                                        {
                                                            if (createLog)
                                                            {
                                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                                Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                                            }

                                                            CopyFiles(createUSBWorker, e);

                                                            // Missing images again use the INI-specific message.
                                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                                                MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                                            {
                                                                returnCode = (int)applicationExitCode.Failure;

                                                                if (createLog)
                                                                    Logger.LogCommandStatements(string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                                Console.WriteLine("\n" + string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                            }
                                                            else if (MessageStatus == Constants.CopyFailed ||
                                                                    MessageStatus == Constants.USBUnplugged ||
                                                                    MessageStatus == Constants.CorruptedISO ||
                                                                    MessageStatus == Constants.EmptyISO ||
                                                                    MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                                    MessageStatus == "Failed to extract Recovery file." ||
                                                                    MessageStatus == "Failed to extract file: {0}")
                                                            {
                                                                returnCode = (int)applicationExitCode.Failure;

                                                                if (createLog)
                                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                                            }
                                                            else
                                                            {
                                                                if (createLog)
                                                                {
                                                                    Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                                    Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                                }
                                                                Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                else
                                {
                                    // Size failure for the INI partition list, with
                                    // partitionSizeTotal in the message.
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                // Only these two drive errors set Failure. Both print the
                                // InvalidUSBDrive text.
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }
                        // Queues the closing keystroke and shutdown for the INI creation run.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Partition-only run from an INI file: load, drive and size checks, then
                    // clean, partition and format, with no copy.
                    case "PartitionINI":

                        // Set before loading, so the loader and the partition helpers see
                        // partition-only mode.
                        isPartitionOnly = true;
                        // args[0] must be the "/i:" switch.
                        var partitionINIFile = args[0].ToLower().Split(new string[] { "/i:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, partitionINIFile[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB partitioning using INI file:" + partitionINIFile[0], logAssemblyPath, logFileName, false);

                        // Loads the INI from the combined path. The checks below read objDDM and
                        // MessageStatus.
                        GetINIInfo(FilePath);

                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery.PartitionList.Count <= 0)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            var usbIdINI = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbIdINI[0] + Constants.COLON);

                            cmdDriveLetter = usbIdINI[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // Size check against the INI's partition list before anything is
                                // written.
                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                    {
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);
                                        Logger.LogCommandStatements("USB Partitioning is started", logAssemblyPath, logFileName, false);
                                    }

                                    // No validation happens in this case, so cleaning follows
                                    // directly after the size check.
                                    CleanMBR();
                                    createUSBWorker = new BackgroundWorker();

                                    PartitionUSB(createUSBWorker, e);

                                    // Same partition failure list as the other cases.
                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.PartitionFailed ||
                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;

                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                        }
                                        // Formatting follows only a successful partition step.
                                        FormatUSB(createUSBWorker, e);

                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements(Constants.SuccessfullyPartitioned, logAssemblyPath, logFileName, false);
                                            }

                                            // Prints the partition success text unless the status
                                            // is USBUnplugged. In that case it sets Failure and
                                            // prints the status instead.
                                            if (MessageStatus != Constants.USBUnplugged)
                                                Console.WriteLine("\n" + Constants.SuccessfullyPartitioned);
                                            else
                                            {
                                                returnCode = (int)applicationExitCode.Failure;
                                                Console.WriteLine("\n" + MessageStatus);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Size failure with the total partition size in the message.
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                // Only these two drive errors set Failure. This case logs the
                                // returned message itself, while the console shows the
                                // InvalidUSBDrive text.
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }

                        // Queues the closing keystroke and shutdown.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Validation only, driven by an INI file. Only args[0] is read, and no drive
                    // is partitioned.
                    case "ValidateINI":

                        // args[0] must be the "/i:" switch naming the INI file.
                        var valINIFile = args[0].ToLower().Split(new string[] { "/i:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, valINIFile[0]);

                        // Both flags are set before GetINIInfo, so loading already sees a
                        // validation-only run.
                        isOnlyValidation = true;
                        IsMETAFileValidation = true;

                        if (createLog)
                            Logger.LogCommandStatements("Validate Recovery files using INI file:" + valINIFile[0], logAssemblyPath, logFileName, false);


                        // Loads the INI description from the resolved path.
                        GetINIInfo(FilePath);

                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery.PartitionList.Count <= 0)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            if (createLog)
                                Logger.LogCommandStatements("Validating Recovery files with respect to MD5/CRC values", logAssemblyPath, logFileName, false);

                            // The shared flag chooses between whole-image validation and the
                            // per-file MD5/CRC check.
                            if (!IsNewMetaFile)
                            {
                                // On success, the ISO-validated text is printed. On failure,
                                // MessageStatus is formatted with fileName.
                                if (ValidateISOImages(objDDM.Recovery, e))
                                {
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.SuccessfullyISOValidated, logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + Constants.SuccessfullyISOValidated);
                                }
                                else
                                {
                                    returnCode = (int)applicationExitCode.Failure;

                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else
                            {
                                // A worker is created because the validation helper takes one.
                                createUSBWorker = new BackgroundWorker();

                                // IsMETAFileValidation is already set above, so it is not set
                                // again before this call.
                                ValidateUSBKeyorMETAFileForMD5orCRC(createUSBWorker, e);

                                // A removed drive or an empty key ends the run with Failure.
                                if (MessageStatus == Constants.USBUnplugged || MessageStatus == "Selected USB key is empty.")
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (MessageStatus == Constants.NoActivePartition)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (DistinctLSTList.Count > 0)
                                {
                                    // Entries marked "Invalid" or "Missing" make up the shared
                                    // error list.
                                    ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());

                                    if (ErrorFileList.Count > 0)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:");
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:", logAssemblyPath, logFileName, true);
                                            Logger.LogCommandStatements("List of Invalid Files", logAssemblyPath, logFileName, true);
                                        }
                                        foreach (var item in ErrorFileList)
                                        {
                                            string errorLine = item.Name + " - " + item.IsFileLevelMD5Valid;

                                            Console.WriteLine(errorLine);
                                            if (createLog)
                                                Logger.LogCommandStatements(errorLine, logAssemblyPath, logFileName, false);
                                        }
                                    }
                                    else
                                    {
                                        // No failed entries, so the success text is printed and
                                        // returnCode is left unchanged.
                                        Console.WriteLine("\nSuccessfully Validated Recovery USB key");
                                        if (createLog)
                                            Logger.LogCommandStatements("Successfully Validated Recovery USB key", logAssemblyPath, logFileName, false);
                                    }
                                }
                                else
                                {
                                    // Reached when the per-file list is empty. The same success
                                    // text is printed.
                                    Console.WriteLine("\nSuccessfully Validated Recovery USB key");
                                    if (createLog)
                                        Logger.LogCommandStatements("Successfully Validated Recovery USB key", logAssemblyPath, logFileName, false);
                                }
                            }
                        }
                        // Queues the closing keystroke and shutdown with the validation result.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Creation from an INI file without any validation step: after the size check
                    // it goes straight to clean, partition, format and copy.
                    case "CreateINI":

                        // args[0] must be the "/i:" switch.
                        var createINIFile = args[0].ToLower().Split(new string[] { "/i:" }, StringSplitOptions.RemoveEmptyEntries);
                        FilePath = System.IO.Path.Combine(assemblyPath, createINIFile[0]);

                        if (createLog)
                            Logger.LogCommandStatements("Recovery USB creation using INI file:" + createINIFile[0], logAssemblyPath, logFileName, false);

                        // Loads the INI from FilePath, which is set just above.
                        GetINIInfo(FilePath);

                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery.PartitionList.Count <= 0)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] gives the drive letter through the "/t:" switch.
                            var usbId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbId[0] + Constants.COLON);

                            cmdDriveLetter = usbId[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                if (createLog)
                                    Logger.LogCommandStatements("Validating USB size with respect to partition sizes", logAssemblyPath, logFileName, false);

                                // The last gate before the drive is changed. A false result prints
                                // the size message.
                                if (ValidateUSBSize(objDDM.Recovery.PartitionList, Convert.ToDouble(SelectedUSB.USBSize), e))
                                {
                                    if (createLog)
                                    {
                                        Logger.LogCommandStatements("Validated USB size with respect to partition sizes", logAssemblyPath, logFileName, false);
                                        Logger.LogCommandStatements("Validating Recovery files with respect to MD5/CRC values", logAssemblyPath, logFileName, false);
                                    }

                                    // Cleaning follows the size check directly. The preceding log
                                    // entry names checksum validation, but no validation call runs
                                    // here.
                                    CleanMBR();
                                    createUSBWorker = new BackgroundWorker();

                                    PartitionUSB(createUSBWorker, e);

                                    // Same partition failure list as elsewhere.
                                    if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.PartitionFailed ||
                                                MessageStatus == Constants.InsufficientUSBStorage ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;

                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        if (createLog)
                                        {
                                            Logger.LogCommandStatements("USB partitioning completed", logAssemblyPath, logFileName, false);
                                            Logger.LogCommandStatements("USB Formatting started", logAssemblyPath, logFileName, false);
                                        }

                                        FormatUSB(createUSBWorker, e);

                                        if (MessageStatus == Constants.FormatFailed || MessageStatus == Constants.USBUnplugged)
                                        {
                                            returnCode = (int)applicationExitCode.Failure;

                                            if (createLog)
                                                Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                            Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("USB formatting completed", logAssemblyPath, logFileName, false);
                                                Logger.LogCommandStatements("Recovery files extracting and copying into partition process started", logAssemblyPath, logFileName, false);
                                            }

                                            CopyFiles(createUSBWorker, e);

                                            // Missing images are reported with the INI wording,
                                            // with fileName filling {0}.
                                            if (MessageStatus == Constants.ISOFilenotFound ||
                                                MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                            {
                                                returnCode = (int)applicationExitCode.Failure;

                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(Constants.ISOFilenotFoundwithINI, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else if (MessageStatus == Constants.CopyFailed ||
                                                MessageStatus == Constants.USBUnplugged ||
                                                MessageStatus == Constants.CorruptedISO ||
                                                MessageStatus == Constants.EmptyISO ||
                                                MessageStatus == Constants.FileSizeExceededwithFAT32 ||
                                                MessageStatus == "Failed to extract Recovery file.")
                                            {
                                                returnCode = (int)applicationExitCode.Failure;

                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else if (MessageStatus == "Failed to extract file: {0}")
                                            {
                                                returnCode = (int)applicationExitCode.Failure;

                                                if (createLog)
                                                    Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                                Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (createLog)
                                                {
                                                    Logger.LogCommandStatements("Recovery files extracting and copying into partition process completed", logAssemblyPath, logFileName, false);
                                                    Logger.LogCommandStatements(Constants.SuccessfullyCreated, logAssemblyPath, logFileName, false);
                                                }
                                                Console.WriteLine("\n" + Constants.SuccessfullyCreated);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Size failure, reported with the total partition size.
                                    returnCode = (int)applicationExitCode.Failure;

                                    if (createLog)
                                        Logger.LogCommandStatements(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                    Console.WriteLine(string.Format(MessageStatus, partitionSizeTotal + " GB ", System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }

                        // Queues the closing keystroke and shutdown.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;

                    // Checks an already-written recovery key against a META or INI description,
                    // without changing the drive.
                    case "ValidateUSB":

                        // Emptied first, so failures from an earlier validation on this object are
                        // not counted in this run.
                        ErrorFileList.Clear();

                        // Any args[0] starting with "/m" is read as META. Every other value is
                        // split as an INI argument, so a switch other than "/i:" is passed on as
                        // is.
                        if (args[0].ToLower().StartsWith("/m"))
                        {
                            var valUSBMETAFile = args[0].ToLower().Split(new string[] { "/m:" }, StringSplitOptions.RemoveEmptyEntries);
                            FilePath = System.IO.Path.Combine(assemblyPath, valUSBMETAFile[0]);

                            if (createLog)
                                Logger.LogCommandStatements("Validating Recovery USB key using META file:" + valUSBMETAFile[0], logAssemblyPath, logFileName, false);

                            // The META loader uses FilePath, which was set just above.
                            GetRecoveryInfo();
                        }
                        else
                        {
                            var valUSBINIFile = args[0].ToLower().Split(new string[] { "/i:" }, StringSplitOptions.RemoveEmptyEntries);
                            FilePath = System.IO.Path.Combine(assemblyPath, valUSBINIFile[0]);

                            if (createLog)
                                Logger.LogCommandStatements("Validating Recovery USB key using INI file:" + valUSBINIFile[0], logAssemblyPath, logFileName, false);

                            // The INI loader receives the resolved path directly.
                            GetINIInfo(FilePath);
                        }

                        // Load failures are checked the same way for both description types. Note
                        // that this case tests for a missing Recovery part, even for INI input.
                        if (MessageStatus != string.Empty && objDDM == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else if (MessageStatus != string.Empty && objDDM.Recovery == null)
                        {
                            returnCode = (int)applicationExitCode.Failure;

                            if (createLog)
                                Logger.LogCommandStatements(MessageStatus, logAssemblyPath, logFileName, false);

                            Console.WriteLine(MessageStatus);
                        }
                        else
                        {
                            // args[1] gives the drive to validate through "/t:".
                            var usbId = args[1].ToLower().Split(new string[] { "/t:" }, StringSplitOptions.RemoveEmptyEntries);

                            var usbInfo = new USBDeviceInfo(usbId[0] + Constants.COLON);

                            cmdDriveLetter = usbId[0];
                            GetDiskInformation(usbInfo);

                            if (ConsoleSelectedUSB != null && ConsoleSelectedUSB.DriveID != null)
                            {
                                SelectedUSB = ConsoleSelectedUSB;

                                // The older route compares the key with LST listings. The newer
                                // one checks each file's MD5/CRC.
                                if (!IsNewMetaFile)
                                {
                                    #region old functionality MD5 files check for USB key with META file
                                    // The lists and _counter are reset before ValidateUSBKey, so
                                    // no results from a previous validation carry into this one.
                                    FinalLSTList.Clear();
                                    ErrorFileList.Clear();
                                    _counter = 0;

                                    // Takes no arguments. It works on the SelectedUSB set above
                                    // and reports through MessageStatus.
                                    ValidateUSBKey();

                                    // These four statuses mean the LST data or the key itself
                                    // could not be used, and the run fails.
                                    if (MessageStatus == "LST files does not exist in the location." ||
                                        MessageStatus == "LST file associated with the usb key is corrupted." ||
                                        MessageStatus == "Selected USB key is empty." ||
                                        MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;

                                        // The message's {0} is filled with isoFileName plus
                                        // ".lst", naming the listing file involved.
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, isoFileName + ".lst", System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine(string.Format(MessageStatus, isoFileName + ".lst", System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region new functionality of MD5/CRC Files check

                                    // A worker is created because the MD5/CRC helper takes one.
                                    createUSBWorker = new BackgroundWorker();
                                    ValidateUSBKeyorMETAFileForMD5orCRC(createUSBWorker, e);

                                    // A removed drive or an empty key ends validation with
                                    // Failure.
                                    if (MessageStatus == Constants.USBUnplugged || MessageStatus == "Selected USB key is empty.")
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else if (MessageStatus == Constants.NoActivePartition)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else if (MessageStatus == Constants.ISOFilenotFoundwithEXE)
                                    {
                                        returnCode = (int)applicationExitCode.Failure;
                                        if (createLog)
                                            Logger.LogCommandStatements(string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture), logAssemblyPath, logFileName, false);

                                        Console.WriteLine("\n" + string.Format(MessageStatus, fileName, System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else if (DistinctLSTList.Count > 0)
                                    {
                                        // Entries marked "Invalid" or "Missing" make up the shared
                                        // error list.
                                        ErrorFileList = new ObservableCollection<LST>(DistinctLSTList.Where(x => x.IsFileLevelMD5Valid == "Invalid" || x.IsFileLevelMD5Valid == "Missing").ToList());

                                        if (ErrorFileList.Count > 0)
                                        {
                                            // Any failed entry sets the exit code to Failure. Each
                                            // file is then printed with its status.
                                            returnCode = (int)applicationExitCode.Failure;
                                            Console.WriteLine("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:");
                                            if (createLog)
                                            {
                                                Logger.LogCommandStatements("\nUSB validation failed. \n List of files that failed MD5/CRC check are displayed below:", logAssemblyPath, logFileName, true);
                                                Logger.LogCommandStatements("List of Invalid Files", logAssemblyPath, logFileName, true);
                                            }
                                            foreach (var item in ErrorFileList)
                                            {
                                                string errorLine = item.Name + " - " + item.IsFileLevelMD5Valid;

                                                Console.WriteLine(errorLine);
                                                if (createLog)
                                                    Logger.LogCommandStatements(errorLine, logAssemblyPath, logFileName, false);
                                            }
                                        }
                                        else
                                        {
                                            // Every listed file passed, so the success text is
                                            // printed.
                                            Console.WriteLine("\nSuccessfully Validated Recovery USB key");
                                            if (createLog)
                                                Logger.LogCommandStatements("Successfully Validated Recovery USB key", logAssemblyPath, logFileName, false);
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("\nSuccessfully Validated Recovery USB key");
                                        if (createLog)
                                            Logger.LogCommandStatements("Successfully Validated Recovery USB key", logAssemblyPath, logFileName, false);
                                    }

                                    #endregion
                                }
                            }
                            else if (MessageStatus != string.Empty)
                            {
                                // Only these two drive errors set Failure. The InvalidUSBDrive
                                // text is printed for both.
                                if (MessageStatus == Constants.InvalidUSBDrive || MessageStatus == Constants.DriveDetectionError)
                                {
                                    returnCode = (int)applicationExitCode.Failure;
                                    if (createLog)
                                        Logger.LogCommandStatements(Constants.InvalidUSBDrive, logAssemblyPath, logFileName, false);

                                    Console.WriteLine(Constants.InvalidUSBDrive);
                                }
                            }
                        }
                        // Queues the closing keystroke and shutdown for the validation run.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SendKeys.SendWait("{ENTER}");
                            System.Windows.Application.Current.Shutdown(returnCode);
                        }));
                        break;
                }
            }
            catch (ArgumentException exArg)
            {
                // Any ArgumentException from parsing or the helpers ends the run with Failure.
                // Unlike the general catch, it prints the exception's own message.
                returnCode = (int)applicationExitCode.Failure;
                Console.WriteLine("\n" + exArg.Message);
                // The exception details go to the log only when the extensive-log constant is on.
                if (Constants.IsExtensiveLog)
                    Logger.LogException(MessageStatus, exArg);

                // Logs MessageStatus, which holds whatever the last helper set before the
                // exception. It may be empty.
                Logger.Log(MessageStatus);

                // The catch also queues the shutdown, because the case that threw never reached
                // its own.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SendKeys.SendWait("{ENTER}");
                    System.Windows.Application.Current.Shutdown(returnCode);
                }));
            }
            catch (Exception ex)
            {
                // Every other exception, such as an index error from a malformed switch or a null
                // model, ends with Failure.
                returnCode = (int)applicationExitCode.Failure;
                // Prints MessageStatus, not the exception text. The console therefore shows the
                // last status a helper set.
                Console.WriteLine("\n" + MessageStatus);
                if (Constants.IsExtensiveLog)
                    Logger.LogException(MessageStatus, ex);

                Logger.Log(MessageStatus);

                // Queues the same Enter keystroke and shutdown, so the process exits with the
                // Failure code.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SendKeys.SendWait("{ENTER}");
                    System.Windows.Application.Current.Shutdown(returnCode);
                }));
            }
            finally
            {
                // Runs on success and on failure alike, writing the closing separator when a log
                // was requested. The shutdown queued earlier runs on the dispatcher without
                // waiting for this method, so this block does not depend on it.
                if (createLog)
                    Logger.LogCommandStatements("================================", logAssemblyPath, logFileName, true);
            }
        }
    }
}
