/*
 * Handles the USB recovery workflow for the view model: it reads and checks the encrypted recovery
 * metadata file, finds removable USB drives through WMI, writes manual files to a roaming folder,
 * and checks written USB files against expected MD5 hashes. GetRecoveryInfo fills objDDM,
 * IsNewMetaFile and IsoFileNamesList, which the validation step relies on through the
 * DistinctLSTList and DuplicateLSTList entries. GetFileCount totals maxBytes and _counter in
 * shared fields. ValidateUSBFiles uses loopCounter and percentPerFile to report progress. Results
 * are reported through MessageStatus and by dispatching message flyout updates to the UI thread
 * unless isCommandline is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.ViewModel
{
 public partial class BurnUSBViewModel : BaseViewModel, IDisposable
 {
  #region PrivateMethods

  #region Validation

  /// <summary>
  /// Writes a manual file's content under the roaming folder and returns its full path. The
  /// ValidateSource argument is not read. The folder is created if it is missing, and any existing
  /// file with the same name is replaced.
  /// </summary>
  private String CreateTempFile(ManualFile manualFile, string ValidateSource)
  {
   String tempFilePath = string.Empty;
   try
   {
    string roamingFolderPath = Constants.userRomingFolderRootPath;
    Directory.CreateDirectory(roamingFolderPath);
    tempFilePath = Path.Combine(roamingFolderPath, manualFile.Name);
    // Converts all line endings to CRLF in two steps so existing CRLF pairs are not doubled; for
    // example "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc".
    string fileData = manualFile.FContent.Replace("\r\n", "\n").Replace("\n", "\r\n");
    // The file is deleted first so File.Create starts from an empty file rather than reusing an
    // existing one.
    if (System.IO.File.Exists(tempFilePath))
    {

     System.IO.File.Delete(tempFilePath);

    }
    // If you need to create a new file.
    using (FileStream fileHandle = System.IO.File.Create(tempFilePath))
    {
     // The text is encoded as UTF-8 and written in one call; disposing the stream in the using
     // block flushes and closes the file.
     Byte[] info = new UTF8Encoding(true).GetBytes(fileData);
     fileHandle.Write(info, 0, info.Length);
    }
    return tempFilePath;
   }
   catch (Exception ex)
   {
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("There was an exception creating manual files in temp", ex);
    }
    Logger.Log("There was an exception creating manual files in temp");
    // On failure the caller still gets a path: it is empty if the error came before Path.Combine,
    // otherwise it is the target path even though the file may not have been written.
    return tempFilePath;
   }
  }

  /// <summary>
  /// Walks a folder tree depth-first and checks each visible file's MD5 against the expected list.
  /// Each file's status is written into the matching LST entry, and an Invalid entry is added for
  /// any file that is not expected. Progress goes through the BackgroundWorker, and the walk stops
  /// at the next file once cancellation is pending.
  /// </summary>
  private void ValidateUSBFiles(DirectoryInfo root, BackgroundWorker worker, DoWorkEventArgs e)
  {
   FileInfo[] files = null;
   DirectoryInfo[] subDirs = null;

   // First, process all the files directly under this folder
   try
   {
    files = root.GetFiles("*.*");

    if (files != null)
    {
     foreach (System.IO.FileInfo file in files)
     {
      // Cancellation is checked once per file; returning here skips the remaining files and
      // subfolders and leaves IsUSBValidationCompleted unset by this call.
      if (worker.CancellationPending)
      {
       if (e != null)
        e.Cancel = true;
       return;
      }
      VerifiedText = "Verifying ";
      // VerifiedNumber counts every file seen, including hidden and system files that are skipped
      // below, while loopCounter counts only the files that are actually hashed.
      VerifiedNumber = VerifiedNumber + 1;

      try
      {
       // Files marked system or hidden, and anything named System Volume Information, are left out
       // of the hash check.
       if ((file.Attributes & FileAttributes.System) != FileAttributes.System && (file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && file.Name != "System Volume Information")
       {
        loopCounter = loopCounter + 1;
        fileName = file.FullName;
        // Drops the first two characters, the drive letter and colon, so "E:\sources\a.wim"
        // becomes "\sources\a.wim" and can match the drive-independent names in the metadata.
        fileName = fileName.Substring(2, fileName.Length - 2);
        string md5value = md5Cyrpto.GetFileMD5Hash(file.FullName);

        // Names are compared case-insensitively, so "\Sources\A.WIM" matches "\sources\a.wim".
        fileInfo = DistinctLSTList.Find(x => x.Name.ToUpperInvariant() == fileName.ToUpperInvariant());

        if (fileInfo != null)
        {
         if (md5value == fileInfo.FileLevelMD5)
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
         // A name listed more than once in the metadata only counts as valid when both the name
         // and the hash match one of its DuplicateLSTList entries.
         fileInfo = DuplicateLSTList.Find(x => x.Name.ToUpperInvariant() == fileName.ToUpperInvariant() && x.FileLevelMD5 == md5value);

         if (fileInfo != null)
         {
          fileInfo.IsFileLevelMD5Valid = "Valid";
         }
         else
         {
          // A file that matches no expected entry is recorded as Invalid, so files that should not
          // be on the drive also fail validation.
          DistinctLSTList.Add(new LST()
          {
           Name = fileName,
           IsFileLevelMD5Valid = "Invalid"
          });
         }
        }

        if (worker.WorkerReportsProgress)
        {
         System.Threading.Thread.Sleep(500);
         // The percentage is the running count of hashed files times percentPerFile; with
         // percentPerFile 0.5, the 50th hashed file reports 25. The half-second pause runs only
         // when progress reporting is on.
         worker.ReportProgress(Convert.ToInt32(loopCounter * percentPerFile));
        }
       }
      }
      catch (Exception ex)
      {
       // An error on one file is logged and the walk moves on to the next file rather than
       // stopping the whole check.
       SetActivePartition();
       if (Constants.IsExtensiveLog)
       {
        Logger.LogException("Generic Error occured", ex);
       }
       Logger.Log("Generic Error occured");
      }
     }


     // Subfolders are visited only after all files at this level, and System Volume Information is
     // not entered.
     subDirs = root.GetDirectories();
     foreach (DirectoryInfo dirInfo in subDirs)
     {
      if (dirInfo.Name != "System Volume Information")
      {
       ValidateUSBFiles(dirInfo, worker, e);
      }
     }
    }
    // The flag is set at the end of every call that is not cancelled, including the recursive
    // calls for subfolders.
    IsUSBValidationCompleted = true;
   }
   catch (UnauthorizedAccessException ex)
   {
    // An access or missing-folder error while listing this folder ends this level only; the
    // caller's loop then goes on with its next sibling folder.
    SetActivePartition();
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Unauthorized Access Exception occured", ex);
    }
    Logger.Log("Unauthorized Access Exception occured");
   }
   catch (DirectoryNotFoundException ex)
   {
    SetActivePartition();
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Directory not found exception occured", ex);
    }
    Logger.Log("Directory not found exception occured");
   }
  }


  /// <summary>
  /// Adds the size and number of every file in a DiscUtils folder tree to maxBytes and _counter.
  /// These fields are only added to, so the caller must reset them before counting a new tree.
  /// </summary>
  private void GetFileCount(DiscUtils.DiscDirectoryInfo root)
  {
   DiscUtils.DiscFileInfo[] files = null;
   DiscUtils.DiscDirectoryInfo[] subDirs = null;

   try
   {
    files = root.GetFiles("*.*");
   }
   catch (UnauthorizedAccessException ex)
   {
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Unauthorized Access Exception occured", ex);
    }
    Logger.Log("Unauthorized Access Exception occured");
   }
   catch (DirectoryNotFoundException ex)
   {
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Directory not found exception occured", ex);
    }
    Logger.Log("Directory not found exception occured");
   }

   // If listing the files failed, files stays null and this folder's subfolders are not counted
   // either.
   if (files != null)
   {
    // Sum file CountCounter
    foreach (DiscUtils.DiscFileInfo file in files)
    {
     maxBytes += file.Length;
     _counter++;
    }
    subDirs = root.GetDirectories();
    foreach (DiscUtils.DiscDirectoryInfo dirInfo in subDirs)
    {
     GetFileCount(dirInfo);
    }
   }
  }

  #endregion

  #region Private Methods Methods

  /// <summary>
  /// Deletes the listed files from drivePath and counts the ones that were already gone. It then
  /// hides the loader and either shuts down the application or goes back to the recovery selection
  /// screen. A message is shown afterwards if any file was missing.
  /// </summary>
  public void DeleteISOImages(List<Model.File> fileslist)
  {

   int missingFileCount = 0;
   try
   {
    foreach (Model.File file in fileslist)
    {
     if (System.IO.File.Exists(Path.Combine(drivePath, file.Name)) == true)
     {
      System.IO.File.Delete(Path.Combine(drivePath, file.Name));
     }
     else
     {
      missingFileCount = missingFileCount + 1;
     }
    }
    // Navigation happens before the missing-file check, so the missing-file message appears on top
    // of the screen that was just selected.
    mainVM.IsLoaderVisible = "Hidden";
    if (Constants.IsDMT)
    {
     Application.Current.Shutdown();
    }
    else
    {
     objMenu.ShowHide(mainVM, "SelectRecovery");
    }
    // The flyout is shown even when only one of several files was missing; a thrown delete error
    // skips both the navigation and this message.
    if (missingFileCount > 0)
    {
     MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["FileNotFound"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);

     SendProgresstoDDS(Constants.USBcreationfinished, "You have confirmed to delete the files. But the files are not present in expected location. They may have been manually deleted or moved to different location.", "USB creation finished");
     Logger.Log("You have confirmed to delete the files. But the files are not present in expected location. They may have been manually deleted or moved to different location.");
     MessageStatus = Constants.ISOnotfoundforDelete;
     IsCreateUSBEnable = true;
     mainVM.IsLoaderVisible = "Hidden";
     mainVM.IsMessageFlyoutVisible = true;
    }
   }
   catch (Exception ex)
   {
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Unable to delete the iso files", ex);
    }
    Logger.Log("Unable to delete the iso files");
   }
  }

  /// <summary>
  /// Decrypts the selected recovery metadata file, checks its XML signature and deserializes it
  /// into objDDM. The result is stored in MessageStatus, which is set before any UI work is queued,
  /// so callers on this thread can read it straight away. In GUI mode, failures also show an error
  /// flyout through the dispatcher.
  /// </summary>
  public void GetRecoveryInfo()
  {

   string decryptedString;
   bool isValid;

   // The check only looks for ".rmf" anywhere in the lowercased path, not strictly at the end as
   // an extension.
   if (FilePath.ToLower().Contains(".rmf"))
   {
    if (System.IO.File.Exists(FilePath))
    {
     try
     {
      SendProgresstoDDS(Constants.Decryptioncomplete, "", "Decryption Started");
      decryptedString = AESCryptography.DecryptContent(FilePath);
      isValid = true;

      // Decrypted content that contains a signature element goes through XML signature
      // verification; content without one goes to the unsigned branch below.
      if (decryptedString.Contains("<Signature"))
      {
       XmlDocument xmlDocument = new XmlDocument();
       // Whitespace is kept because the signed digest covers the exact text, and reformatting the
       // document would make a valid signature fail.
       xmlDocument.PreserveWhitespace = true;
       try
       {
        xmlDocument.LoadXml(decryptedString);

        // Create a new SignedXml object and pass it the XML document class.
        SignedXml signedXml = new SignedXml(xmlDocument);

        // Find the "Signature" node and create a new
        // XmlNodeList object.
        XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");

        // Load the signature node.
        signedXml.LoadXml((XmlElement)nodeList[0]);
        // The signature is checked against this built-in certificate, not against a certificate
        // carried inside the file.
        X509Certificate2 certificate = new X509Certificate2(System.Convert.FromBase64String("MIID8jCCAtqgAwIBAgIEViC99jANBgkqhkiG9w0BAQUFADCBuTEhMB8GCSqGSIb3DQEJARYSZ2RpaGVscEBsZW5vdm8uY29tMQswCQYDVQQGEwJVUzEXMBUGA1UECAwOTm9ydGggQ2Fyb2xpbmExFDASBgNVBAcMC01vcnJpc3ZpbGxlMQ8wDQYDVQQKDAZMZW5vdm8xKjAoBgNVBAsMIUdsb2JhbCBEZXZlbG9wbWVudCBJbmZyYXN0cnVjdHVyZTEbMBkGA1UEAwwSTGVub3ZvIChVU0EpLCBJbmMuMCAXDTE1MTAxNjA5MDcxMVoYDzIxMTUxMDE2MDkwNzExWjCBuTEhMB8GCSqGSIb3DQEJARYSZ2RpaGVscEBsZW5vdm8uY29tMQswCQYDVQQGEwJVUzEXMBUGA1UECAwOTm9ydGggQ2Fyb2xpbmExFDASBgNVBAcMC01vcnJpc3ZpbGxlMQ8wDQYDVQQKDAZMZW5vdm8xKjAoBgNVBAsMIUdsb2JhbCBEZXZlbG9wbWVudCBJbmZyYXN0cnVjdHVyZTEbMBkGA1UEAwwSTGVub3ZvIChVU0EpLCBJbmMuMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnJL6jmJoKjnvi3Ri7eiVzm+FbEZy8OZMvx09fpwgNUP0LeK1dY/c14R6SwpgdLAI6tg5IEp0N7gBlvHIZT+mzWkU3JxoGv6i8YlGHZ1VzZK3rjK7LYiqANJnNVtZdz3B1KwUcuzkKJq49+4QM8EMKDhmBYPdsc0asmxeKXI85B6vXl2pE4bg4QK5WaBaI2rvrpm8mxcXdGBjCDiWgWgsREs12HN5fe0+aaJkGOFYUHW5MWRrzc95wN10r+EDqd/VdAsZE8nHkDQmPRTqITgNBFEtpkp01WOaiVgo2VOF9cA4NMi7UTJjju8frOLJVrMknCS/QdfHhr6942HqOV0UuQIDAQABMA0GCSqGSIb3DQEBBQUAA4IBAQB99CLaGVUGvkG4F8/0doMy/cQXkGG5k2Adejvgy7F6cR8zV2EXR9lOFvAn5C9oB9B4i+xit+LA11fqp4VOerhgZez0UvsKNYgsqWL+QOxq71/4sPsYkEhsfPdxweRZn54pcNdqYaJwt0F0GteMaPq0nzWpLyda7QtRnuBAeB2H9zI0K1N6DTom3ySip+nw+5TZTu0CaGRhGOn+lYK+AI3pc9JtWm9s/2k5iIrkpoL7lENWkB93tOOJNY7kPWKZ4Ar841pAnqtXI7pBxbsaZtUz+ytWiJDUV+Tn5YYCyuXieniG19nDZ4zquS3Q90VaZnU7b+IQjyr+HbLgdETG26ih"));
        // Passing true checks only the cryptographic signature with the certificate's public key;
        // the certificate's chain and validity period are not checked.
        isValid = signedXml.CheckSignature(certificate, true);

        if (!isValid)
        {
         MessageStatus = Constants.CorruptedMETAFile;

         if (!isCommandline)
         {
          // UI changes are queued on the dispatcher because this method may run off the UI thread;
          // the status is already set above.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
          {
           MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
           SendProgresstoDDS(Constants.Decryptioncomplete, "Recovery META file could not be validated. Please try another file.", "Decryption complete");
           Logger.Log("Recovery META file could not be validated. Please try another file.");
           mainVM.IsLoaderVisible = "Hidden";
           mainVM.IsMessageFlyoutVisible = true;
           IsCreateUSBEnable = true;
          }));
         }
        }
        else
        {
         objDDM = RecoveryParser.XMLDeserialize<DDM>(decryptedString);
         if (objDDM != null)
         {
          // Any manual file entries mark the metadata as the newer format, which is what
          // CreateTempFile's ManualFile input uses. The flag is only ever set to true here.
          if (objDDM.Recovery.ManualFileList.Count > 0)
          {
           IsNewMetaFile = true;
          }
          MessageStatus = Constants.ValidMETAFile;
          // ISO names are gathered only for the older format, where the recovery image comes as
          // ISO files.
          if (!IsNewMetaFile)
          {
           IsoFileNamesList = objDDM.Recovery.FileList.Select(x => x.Name).ToList();
          }
         }
        }
        // Returning here keeps the signed path out of the unsigned checks that follow.
        return;
       }
       catch (Exception ex)
       {
        isValid = false;
        MessageStatus = Constants.CorruptedMETAFile;
        if (!isCommandline)
        {
         Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
         {
          MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
          SendProgresstoDDS(Constants.Decryptioncomplete, ex.StackTrace, "Decryption complete");
          Logger.Log("Recovery META file could not be validated. Please try another file.");
          mainVM.IsLoaderVisible = "Hidden";
          mainVM.IsMessageFlyoutVisible = true;
         }));
        }

        return;
       }

      }
      else
      {
       MessageStatus = Constants.CorruptedMETAFile;

       // Unsigned content is rejected in GUI mode; in command-line mode it is still deserialized
       // and accepted if parsing gives an object.
       if (!isCommandline)
       {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
         MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
         SendProgresstoDDS(Constants.Decryptioncomplete, "Recovery META file could not be validated. Please try another file.", "Decryption complete");
         Logger.Log("Recovery META file could not be validated. Please try another file.");
         mainVM.IsLoaderVisible = "Hidden";
         mainVM.IsMessageFlyoutVisible = true;

        }));
       }

       else if (decryptedString != null && isValid)
       {
        objDDM = RecoveryParser.XMLDeserialize<DDM>(decryptedString);
        if (objDDM != null)
        {
         if (objDDM.Recovery.ManualFileList.Count > 0)
         {
          IsNewMetaFile = true;
         }
         MessageStatus = Constants.ValidMETAFile;
         IsoFileNamesList = objDDM.Recovery.FileList.Select(x => x.Name).ToList();
        }
        else
        {
         MessageStatus = Constants.CorruptedMETAFile;

         if (!isCommandline)
         {
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
          {
           MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
           SendProgresstoDDS(Constants.Decryptioncomplete, "Recovery META file could not be validated. Please try another file.", "Decryption complete");
           Logger.Log("Recovery META file could not be validated. Please try another file.");
           IsCreateUSBEnable = true;
           mainVM.IsLoaderVisible = "Hidden";
           mainVM.IsMessageFlyoutVisible = true;
          }));
         }
        }
       }

       else if (isValid)
       {
        MessageStatus = Constants.CorruptedMETAFile;

        if (!isCommandline)
        {
         Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
         {
          MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
          SendProgresstoDDS(Constants.Decryptioncomplete, "Recovery META file could not be validated. Please try another file.", "Decryption complete");
          Logger.Log("Recovery META file could not be validated. Please try another file.");
          IsCreateUSBEnable = true;
          mainVM.IsLoaderVisible = "Hidden";
          mainVM.IsMessageFlyoutVisible = true;
         }));
        }

       }
      }
     }
     catch (Exception ex)
     {
      MessageStatus = Constants.CorruptedMETAFile;

      if (!isCommandline)
      {
       Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
       {
        MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFile"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
        SendProgresstoDDS(Constants.Decryptioncomplete, ex.StackTrace, "Decryption complete");
        Logger.Log("Recovery META file could not be validated. Please try another file.");
        IsCreateUSBEnable = true;
        mainVM.IsLoaderVisible = "Hidden";
        mainVM.IsMessageFlyoutVisible = true;
        if (Constants.IsExtensiveLog)
        {
         Logger.LogException("Recovery META File corrupted", ex);
        }
        Logger.Log("Recovery META File corrupted");
       }));
      }
     }
    }
    else
    {
     // A missing file only sets the status; no flyout is shown in either mode.
     MessageStatus = Constants.METANotFound;
    }
   }
   else
   {
    // A path without ".rmf" is rejected before any decryption is attempted.
    MessageStatus = Constants.InvalidMETAFileType;
    if (!isCommandline)
    {
     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
     {
      MessageProperties(App.LanguageInfo["METAValidationHeading"], App.LanguageInfo["InvalidMETAFileType"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
      SendProgresstoDDS(Constants.Decryptioncomplete, "Recovery META file could not be validated. Please try another file.", "Decryption complete");
      Logger.Log("Recovery META file could not be validated. Please try another file.");
      mainVM.IsLoaderVisible = "Hidden";
      mainVM.IsMessageFlyoutVisible = true;

     }));
    }
   }
  }

  /// <summary>
  /// Fills in the model, device ID and size for a drive given its letter, and replaces USBInfo with
  /// just that drive. All of the work is queued on the UI thread, so USBInfo is only changed there,
  /// and the caller is then blocked for two seconds.
  /// </summary>
  private void GetDiskInformation(USBDeviceInfo disk)
  {
   Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate () {
    try
    {
     USBInfo.Clear();
     // WMI associations lead from the logical drive letter to its partition, and from there to the
     // physical disk.
     ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("associators of {Win32_LogicalDisk.DeviceID='" +
         disk.DriveLetter + "'} " +
         "where AssocClass = Win32_LogicalDiskToPartition");
     foreach (ManagementObject partition in partitionSearcher.Get())
     {
      ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("associators of {Win32_DiskPartition.DeviceID='" +
          partition["DeviceID"] + "'}  where resultClass = Win32_DiskDrive");

      foreach (ManagementObject result in diskDriveSearcher.Get())
      {
       // Only the first partition and the first disk drive are looked at, because both loops end
       // with an unconditional break.
       if ((result != null) && (result["InterfaceType"].ToString() == "USB"))
       {
        if ((result["MediaType"].ToString() == "Removable media other than floppy") || (result["MediaType"].ToString() == "Removable Media"))
        {
         disk.Name = result["Model"].ToString();
         disk.DriveID = result["DeviceID"].ToString();
         disk.USBSize = ConvertBytetoGB(Convert.ToDouble(result["Size"])).ToString();
         break;
        }
       }
       // A first drive that is not a removable USB device clears disk, so nothing is added and the
       // status becomes InvalidUSBDrive.
       disk = null;
       MessageStatus = Constants.InvalidUSBDrive;
       break;
      }
      break;
     }
     // If the letter has no partition, disk stays non-null with its original fields, and its label
     // is built from whatever Name and USBSize it already had.
     if (disk != null)
     {
      if (disk.DriveLetter != null)
      {
       // The label joins model, size and letter, for example "USB Disk 14.5 GB E:".
       disk.DriveLabel = disk.Name + " " + disk.USBSize + " GB " + disk.DriveLetter;
       if (USBInfo.Where(x => x.DriveLetter == disk.DriveLetter).Count() == 0)
       {
        USBInfo.Add(disk);
       }
       if (isCommandline)
       {
        // In command-line mode a drive with no model name is treated as invalid, and
        // ConsoleSelectedUSB is then set to null.
        if (string.IsNullOrEmpty(disk.Name))
        {
         disk = null;
         MessageStatus = Constants.InvalidUSBDrive;
        }
        ConsoleSelectedUSB = disk;
       }
       else
       {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
         ComboboxSelectedIndex();
        }));
       }
      }
      else
      {
       Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
       {
        ComboboxSelectedIndex();
       }));
      }
     }
    }
    catch (Exception ex)
    {
     MessageStatus = Constants.DriveDetectionError;
     if (Constants.IsExtensiveLog)
     {
      Logger.LogException("Unable to identify attached/removed USB drive information", ex);
     }
     Logger.Log("Unable to identify attached/removed USB drive information");
    }
   }));
   // This blocks the calling thread for two seconds after queuing the work; the queued work has no
   // guarantee of being done by then.
   Thread.Sleep(2000);
  }

  /// <summary>
  /// Rebuilds the list of attached removable USB drives from WMI and then refreshes the combo box
  /// selection. It runs on the caller's thread. The list is cleared first, so entries for drives
  /// that have been removed do not stay in it.
  /// </summary>
  public void GetUSBDriveList()
  {
   try
   {
    // Clearing also resets the selection and disables creation, so a stale selection cannot point
    // at a drive that has gone.
    if (_USBInfo.Count > 0)
    {
     _USBInfo.Clear();
     USBSelectedIndex = -1;
     IsCreateUSBEnable = false;
    }
    using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB' and (MediaType='Removable media other than floppy' or MediaType='Removable media')");
    using ManagementObjectCollection drives = searcher.Get();
    USBDeviceInfo objUSBDeviceInfo = null;
    foreach (ManagementObject drive in drives)
    {
     objUSBDeviceInfo = new USBDeviceInfo();
     objUSBDeviceInfo.Name = drive["Model"].ToString();
     objUSBDeviceInfo.USBSize = ConvertBytetoGB(Convert.ToDouble(drive["Size"])).ToString();
     objUSBDeviceInfo.DriveID = drive["DeviceID"].ToString();

     using ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + drive["DeviceID"].ToString() + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
     using ManagementObjectCollection partitions = partitionSearcher.Get();

     foreach (ManagementObject partition in partitions)
     {
      using ManagementObjectSearcher logicalDiskSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"].ToString() + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
      using ManagementObjectCollection logicalDrives = logicalDiskSearcher.Get();

      // If a drive has several volumes, the last caption seen wins; if it has none, DriveLetter
      // stays null.
      foreach (ManagementObject logicalDrive in logicalDrives)
      {
       objUSBDeviceInfo.DriveLetter = logicalDrive["Caption"].ToString();
      }
     }
     objUSBDeviceInfo.DriveLabel = objUSBDeviceInfo.Name + " " + objUSBDeviceInfo.USBSize + " GB " + objUSBDeviceInfo.DriveLetter;
     // Drives are de-duplicated by letter, so among drives with no letter only the first one is
     // added, because their null letters are equal.
     if (USBInfo.Where(x => x.DriveLetter == objUSBDeviceInfo.DriveLetter).Count() == 0)
      _USBInfo.Add(objUSBDeviceInfo);
    }
    // Called directly here, not through the dispatcher, so this method is expected to run on the
    // UI thread.
    ComboboxSelectedIndex();
   }
   catch (Exception ex)
   {
    MessageStatus = Constants.DriveDetectionError;
    if (Constants.IsExtensiveLog)
    {
     Logger.LogException("Unable to identify attached USB drives", ex);
    }
    Logger.Log("Unable to identify attached USB drives");
   }
  }
  #endregion

  #endregion
 }
}
