using DiscUtils.Udf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
    {
        public void PartitionUSB(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                Logger.Log("Partition Started");
                int partialsize = 0;
                int actualSize = 0;
                var partitionInfo = objDDM.Recovery.PartitionList;
                int[] partsize = new int[partitionInfo.Count];
                int[] filesystem = new int[partitionInfo.Count];
                int[] has_mbr = new int[partitionInfo.Count];

                for (int i = 0; i < partitionInfo.Count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        if (e != null)
                            e.Cancel = true;
                        ResetStatusProperties();
                        return;
                    }
                    Thread.Sleep(1000);
                    ProgressPercentage = Convert.ToInt32(Math.Ceiling((i + 1) * (100.0 / partitionInfo.Count)));
                    StrProgress = ProgressPercentage + "%";

                    if (!isCommandline)
                    {
                        worker.ReportProgress(ProgressPercentage);
                    }
                    else
                    {
                        Console.Write("\rPartitioning...{0}%    ", ProgressPercentage);
                    }

                    if (partitionInfo[i].Format.ToUpper() == "FAT32")
                        filesystem[i] = 0;
                    else if (partitionInfo[i].Format.ToUpper() == "NTFS")
                        filesystem[i] = 1;
                    else if (partitionInfo[i].Format.ToUpper() == "EXFAT")
                        filesystem[i] = 1;

                    if (i == 0)
                        has_mbr[i] = 1;
                    else
                        has_mbr[i] = 0;

                    partsize[i] = Convert.ToInt32(partitionInfo[i].Size);

                    if (partsize[i] == 0)
                    {
                        actualSize = GetZeroPartitionsize(partialsize);
                        partsize[i] = actualSize;
                        break;
                    }

                    if (partsize[i] >= Constants.FAT32MaxPartitionSize && partitionInfo[i].Format == Constants.FileSystemType[0])
                    {
                        partsize[i] = Constants.FAT32MaxPartitionSize;
                    }
                    partialsize = partialsize + partsize[i];
                }

                int part_num = partitionInfo.Count;
                string driveId = SelectedUSB.DriveID;
                try
                {
                    bool driveStatus = USBComponentManager.CheckDriveStatus(driveId);
                    if(driveStatus == false)
                    {
                        MessageStatus = Constants.Driveisinuse;
                        if (!isCommandline)
                        {
                            if (e != null)
                                e.Cancel = true;

                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["Driveisinuse"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                                SendProgresstoDDS(4, Constants.Driveisinuse, "USB partitioning");
                                Logger.Log(Constants.Driveisinuse);
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                            }));
                        }
                    }                   
                    //Clean existing partitions
                    USBComponentManager.DeletePartitions(driveId);
                    //Set Partitions
                    int partition = USBComponentManager.SetPartitions(partsize, filesystem, has_mbr, part_num, driveId);
                    if (partition == 0)
                    {
                        isPartitioningCompleted = false;
                        MessageStatus = Constants.PartitionFailed;
                        if (!isCommandline)
                        {
                            if (e != null)
                                e.Cancel = true;

                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["PartitionFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
                                SendProgresstoDDS(4, Constants.PartitionFailed, "USB partitioning");
                                Logger.Log("Partition Failed");
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                            }));
                        }
                    }
                    else
                    {
                        isPartitioningCompleted = true;
                    }
                    WriteValuetoSector();                    
                }
                catch (EntryPointNotFoundException ex)
                {
                    isPartitioningCompleted = false;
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
                                SendProgresstoDDS(4, ex.StackTrace, "USB partitioning");
                                Logger.Log("Partition Failed");
                                IsCreateUSBEnable = true;
                                mainVM.IsLoaderVisible = "Hidden";
                                mainVM.IsMessageFlyoutVisible = true;
                                ResetStatusProperties();
                            }));
                        }
                    }
                    if (Constants.IsExtensiveLog)
                    {
                        Logger.LogException("Unable to make partiitons in USB Key", ex);
                    }
                    Logger.Log("Unable to make partiitons in USB Key");
                }

            }
            catch (Exception ex)
            {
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
                            SendProgresstoDDS(4, ex.StackTrace, "USB partitioning");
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
                if (double.TryParse(driveSize, out usbSize))
                {
                    totalSize = Convert.ToInt32(Math.Floor(usbSize * 1024));
                }

                size[0] = totalSize;
                filesystem[0] = 1;
                has_mbr[0] = 1;

                int part_num = 1;

                string driveId = SelectedUSB.DriveID;
                //check the file existance
                if (File.Exists(FilePath))
                {
                    FileInfo fi = new FileInfo(FilePath);
                    long filesizeInBytes = Convert.ToInt64(totalSize) * 1024 * 1024;
                    if (fi.Length <= filesizeInBytes)
                    {
                        try
                        {
                            Thread.Sleep(1000);
                            Console.Write("\rPartitioning...{0}%    ", 50);
                            //Clean existing partitions
                            USBComponentManager.DeletePartitions(driveId);
                            //Set Partitions
                            int partition = USBComponentManager.SetPartitions(size, filesystem, has_mbr, part_num, driveId);
                            if (partition == 0)
                            {
                                MessageStatus = Constants.PartitionFailed;
                                Logger.Log(Constants.PartitionFailed);
                            }
                            else
                            {
                                Console.Write("\rPartitioning...{0}%    ", 100);
                            }
                            WriteValuetoSector();
                        }
                        catch (EntryPointNotFoundException ex)
                        {
                            MessageStatus = Constants.PartitionFailed;
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to make partiitons in USB Key", ex);
                            }
                        }
                    }
                    else
                    {
                        MessageStatus = Constants.InsufficientUSBStorage;
                    }
                }
                else
                {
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
                throw;
            }
        }

        public void SinglePartitionUSBFormat()
        {
            try
            {
                Console.Write("\rFormatting....{0}%     ", 10);
                Thread.Sleep(1000);
                char letter = new char();
                Console.Write("\rFormatting....{0}%     ", 50);
                driveLetter = SelectedUSB.DriveLetter;
                letter = driveLetter[driveLetter.Length - 2];
                bool isformatted = USBDriveFormatter.FormatDrive(letter, Constants.SinglePartitionVolumeName, "FAT32", true);
                if (isformatted)
                {
                    Console.Write("\rFormatting....{0}%     ", 100);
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

        public void SinglePartitionUSBCopyFiles(BackgroundWorker copyBackgroundWorker, string filePath, string fileName, DoWorkEventArgs e)
        {
            try
            {
                if (File.Exists(Path.Combine(filePath, fileName)))
                {
                    drivePath = filePath;
                    filePath = Path.Combine(drivePath, fileName);
                    string destinationPath = SelectedUSB.DriveLetter + "\\";
                    string path = Path.Combine(drivePath, fileName);
                    this.fileName = fileName;
                    try
                    {
                        using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            UdfReader udfReader = new UdfReader(file, 2048);
                            GetFileCount(udfReader.Root);
                            udfReader.Dispose();
                        }
                    }
                    catch (Exception exe)
                    {
                        MessageStatus = "Failed to extract Recovery file.";
                        if (Constants.IsExtensiveLog)
                        {
                            Logger.LogException("Unable to get file count for single partition usb key", exe);
                        }
                       
                        Logger.Log("Unable to get file count for single partition usb key");
                    }

                    if(_counter > 0)
                    {
                        try
                        {
                            ExtractISO(filePath, destinationPath, copyBackgroundWorker, e);
                        }
                        catch (Exception ex)
                        {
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
            try
            {
                var partitionInfo = objDDM.Recovery.PartitionList;
                string format = "";
                string label = "";
                driveLetter = SelectedUSB.DriveLetter;
                char letter = driveLetter[driveLetter.Length - 2];

                bool driveStatus = USBComponentManager.CheckDriveStatus(SelectedUSB.DriveID);
                if (driveStatus == false)
                {
                    MessageStatus = Constants.Driveisinuse;
                    if (!isCommandline)
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                        {
                            MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["Driveisinuse"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtYes"], App.LanguageInfo["txtNO"]);
                            SendProgresstoDDS(5, Constants.Driveisinuse, "USB formatting");
                            Logger.Log(Constants.Driveisinuse);
                            IsCreateUSBEnable = true;
                            mainVM.IsLoaderVisible = "Hidden";
                            mainVM.IsMessageFlyoutVisible = true;
                        }));
                    }
                }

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
                        var patitionNo = partitionInfo[i].ID;
                        format = partitionInfo[i].Format;
                        label = partitionInfo[i].Label.Replace(" ", "");
                        USBDriveFormatter.FormatDrive(letter, label, format, true);
                    }
                    else
                    {
                        var patitionNo = partitionInfo[i].ID;
                        format = partitionInfo[i].Format;
                        label = partitionInfo[i].Label;
                        try
                        {
                            USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, i, partitionInfo.Count);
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
                            USBDriveFormatter.FormatDrive(letter, label, format, true);
                        }
                        catch (Exception ex)
                        {
                            if (Constants.IsExtensiveLog)
                            {
                                Logger.LogException("Unable to format partition", ex);
                            }                            
                            Logger.Log("Unable to format partition");
                        }
                    }
                }

                if (!isCommandline)
                {
                    createUSBWorker.ReportProgress(100);
                }

                if (partitionInfo.Count > 1)
                {
                    USBComponentManager.ChangeActivePartition(SelectedUSB.DriveID, 1, partitionInfo.Count);
                }
                if (isPartitionOnly)
                {
                    SetActivePartition();
                }
                IsFormattingCompleted = true;
            }
            catch (Exception ex)
            {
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
                        SendProgresstoDDS(5, ex.StackTrace, "USB formatting");
                        IsCreateUSBEnable = true;
                        mainVM.IsLoaderVisible = "Hidden";
                        mainVM.IsMessageFlyoutVisible = true;
                        ResetStatusProperties();
                    }));
                }
            }
        }
    }
}
