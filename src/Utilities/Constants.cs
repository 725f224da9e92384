/*
 * Holds the application's shared values in one static class: user-facing message texts, format
 * strings with numbered placeholders, file names and extensions, file-dialog filters, Win32
 * device-change codes, size units and process-wide settings. Members marked const are fixed at
 * compile time and copied into the code that reads them. The static fields are initialized once,
 * in declaration order, and any code in the process can reassign them, so they act as shared
 * mutable state. Several fields start from another member's value, and some values appear twice
 * under different spellings.
 */
using System;
using System.Globalization;
using System.IO;


namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Static class, so it cannot be instantiated. Its static field initializers run in textual
    /// order before the first static field is read, which matters for fields computed from others,
    /// such as userRomingFolderRootPath.
    /// </summary>
    public static class Constants
    {
        #region Constants
        /// <summary>
        /// Binary size units, with each step a factor of 1024: KB is 1024, MB is 1024 × KB and GB
        /// is 1024 × MB.
        /// </summary>
        public const int KB = 1024;

        public const int MB = 1048576;

        /// <summary>
        /// 1073741824 still fits in an int, but 2 × GB already exceeds int.MaxValue (2147483647),
        /// so multiples must be computed in long arithmetic. For example, 4L * GB gives 4294967296,
        /// while 4 * GB in int would overflow.
        /// </summary>
        public const int GB = 1073741824;

        /// <summary>
        /// Matches the Win32 WM_DEVICECHANGE message number, which a window receives when devices
        /// are attached or removed. The message's wParam carries one of the DBT codes that follow.
        /// </summary>
        public const int WMDeviceChange = 0x0219;

        /// <summary>
        /// Win32 DBT_DEVICEARRIVAL: a device or medium has been inserted and is now available.
        /// </summary>
        public const int DBTDeviceArrival = 0x8000;

        /// <summary>
        /// Win32 DBT_DEVICEQUERYREMOVE: removal has been requested and the device is still present,
        /// so this arrives before it goes away.
        /// </summary>
        public const int DBTDeviceQueryRemove = 0x8001;

        /// <summary>
        /// Win32 DBT_DEVICEREMOVECOMPLETE: the device has already been removed.
        /// </summary>
        public const int DBTDeviceRemoveComplete = 0x8004;

        /// <summary>
        /// Win32 DBT_DEVTYP_VOLUME: the dbch_devicetype value in the DEV_BROADCAST_HDR that lParam
        /// points to when the event concerns a logical volume. In that case the structure is a
        /// DEV_BROADCAST_VOLUME, whose unit mask gives the drive letters.
        /// </summary>
        public const int DBTDevTypeVolume = 0x00000002;

        /// <summary>
        /// File-dialog filter syntax: the text before the pipe is the label the user sees, and the
        /// text after it is a semicolon-separated list of patterns. Both letter cases of the
        /// extension are listed.
        /// </summary>
        public const string FileDialogRmfFilter = "RMF (*.RMF,*.rmf)|*.RMF;*.rmf";

        /// <summary>
        /// Lower-case extension including the dot. ExtensionRmf holds the upper-case form, so a
        /// comparison meant to accept both must ignore case, for example with
        /// StringComparison.OrdinalIgnoreCase.
        /// </summary>
        public const string MetaFileType = ".rmf";        

        public const string SelectRecoveryTab = "SelectRecovery";

        public const string SelectUSBTab = "SelectUSB";

        public const string CreateUSBTab = "CreateUSB";

        /// <summary>
        /// Begins with a backslash, so it can be appended straight to a folder path by string
        /// concatenation, as userRomingFolderRootPath does.
        /// </summary>
        public const string UserRoamingDataFolder = "\\Evritra\\USBRecoveryCreator";

        public const string Select = "Select";

        /// <summary>
        /// These list names hold plural values ("OperatingSystems", "Partitions", "Files",
        /// "ManualFiles"). The internal members named OperatingSystems, Partitions, Files and
        /// ManualFiles hold the singular values instead. Choose between them by value, not by
        /// member name.
        /// </summary>
        public const string OperatingSystemList = "OperatingSystems";

        public const string PartitionList = "Partitions";

        public const string FileList = "Files";

        public const string ManualFileList = "ManualFiles";

        /// <summary>
        /// Accepts the .USB and .DVD extensions in both letter cases under one label.
        /// </summary>
        public const string FileDialogUsbFilter = "USB (.USB,.DVD)|*.USB;*.usb;*.DVD;*.dvd";

        public const string FileDialogIsoFilter = "ISO (.ISO,.iso)|*.ISO;*.iso";

        public const string FileDialogLSTfilter = "LST (.LST,.lst)|*.LST;*.lst";

        /// <summary>
        /// Upper-case counterpart of MetaFileType; the two differ only in case.
        /// </summary>
        public const string ExtensionRmf = ".RMF";

        public const string ChooseRmfFile = "Please choose RMF file";

        public const string IniFileName = "DDDT.INI";

        public const string OsFileName = "OS.xml";

        public const string ExtensionLst = ".lst";

        /// <summary>
        /// The text reports a corrupted recovery file, and {0} is inserted after "Recovery file".
        /// For example, string.Format(ChooseIsoFile, "a.iso") gives "Recovery file a.iso have been
        /// corrupted. So recovery creation process is being aborted."
        /// </summary>
        public const string ChooseIsoFile = "Recovery file {0} have been corrupted. So recovery creation process is being aborted.";

        //States that are used when threads are executed
        public const string Generate = "Generate";

        public const string GenerateManualKey = "GenerateManual"; 

        public const string Validate = "Validate";

        public const string ValidateManualFile = "ValidateManualFile";

        //Constants from  recovery media creation

        public const string OpenMetaFile = "OpenMetaFile";

        public const Int16 Sector = 62;

        public const Int32 SectorValue = 80;

        /// <summary>
        /// Upper-case; INIFileType holds ".ini", so matching either form needs a case-insensitive
        /// comparison.
        /// </summary>
        public const string ExtensionIni = ".INI";

        /// <summary>
        /// Unlike the other extension members, this one includes a leading wildcard. That makes it
        /// a search pattern of the kind Directory.GetFiles accepts, not a bare extension to compare
        /// or append.
        /// </summary>
        public const string ExtensionIso = "*.iso";

        /// <summary>
        /// Holds the same text as NoRemovableDrive. Both are separate constants, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public const string ConnectUSB = "Please connect a Removable USB drive.";

        /// <summary>
        /// internal, so these names are visible only inside this assembly, unlike the public plural
        /// list names above.
        /// </summary>
        internal const string OperatingSystems = "OperatingSystem";

        internal const string Partitions = "Partition";

        internal const string Files = "File";

        internal const string ManualFiles = "ManualFile";

        public const string FailureCancelButtonContent = "NO";

        public const string ConfirmButtonContent = "YES";

        public const string ChooseMetaIniFile = "Please choose RMF or INI file.";
        
    

        /// <summary>
        /// Browser names come in pairs: a bare process name such as "chrome" and the executable
        /// file name with ".exe". Internet Explorer's bare name is the static field BrowserIe near
        /// the end of the class.
        /// </summary>
        public const string BrowserIeEXE = "iexplore.exe";

        public const string BrowserChromeEXE = "chrome.exe";

        public const string BrowserFirefox = "firefox";

        public const string BrowserChrome = "chrome";

        public const string BrowserFirefoxEXE = "firefox.exe";

        public const string BrowserSafari = "safari";

        public const string BrowserSafariEXE = "safari.exe";

        public const string BrowserOperaEXE = "opera.exe";

      

        public const string BrowserOpera = "opera";

        /// <summary>
        /// The embedded \n escapes split the message into three lines when it is displayed.
        /// </summary>
        public const string DependentFileOnPartition = "Recovery files are associated with this partition\n in file info section.\nDO you still want to remove this partition?";

        //MD5 Validation for ISO AND ZIP 
        public const string ValidateMD5Success = "Recovery's MD5/CRC value is valid.";

        public const string ValidateSHASuccess = "Recovery's SHA256 value is valid.";

        /// <summary>
        /// {0} receives the recovery file name: string.Format(FailedToValidateMD5, "r.zip") gives
        /// "Recovery r.zip MD5/CRC validation failed." Calling string.Format with no argument for
        /// {0} throws FormatException.
        /// </summary>
        public const string FailedToValidateMD5 = "Recovery {0} MD5/CRC validation failed.";

        public const string FailedToValidateSHA = "Recovery {0} SHA256 validation failed.";

        public const string EmptyPartitionsFiles = "Please provide partition and file information.";

        public const string DuplicatePartitionIDs = "Please provide unique partition IDs in partition information.";

        public const string SuccessUpdateIniMetafiles = "Successfully updated META file and DDDT.INI file.";

        public const string FailureUpdateIniMetafiles = "Failed to perform update on DDDT.INI and Meta file.";

        public const string SuccessUpdateIniFile = "Successfully updated DDDT.INI file.";

        public const string FailureUpdateIniFile = "Failed to update DDDT.INI file.";

        public const string SaveMetafile = "Successfully created new META file, \nupdated DDDT.INI file.";

        public const string FailureSaveMetafile = "Failed to create META file, \nupdate DDDT.INI file.";

        public const string MetafileCorrupted = "META file has been corrupted. Please select a valid META file.";

        public const string InifileCorrupted = "INI file has been corrupted. Please use a valid DDDT.INI file.";

        public const string OSCorrupted = "OS.xml file is corrupted. Please use a valid OS.xml file.";

        public const string PartitionsLimitation = "Please choose max 4 partitions.";

        public const string IsoFilesNotExisted = "Recovery files associated with Meta or INI file does not exist in the selected location.";

        public const string IsoFileNotFound = "Recovery file has been removed or deleted from the selected location.";

        public const string FailedToGenerateMD5 = "Failed to Generate MD5/CRC key.";

        public const string FailedToExtractISO = "Failed to extract Recovery file.";

        public const string DuplicatePartitionSize = "Zero partition size can be assigned only to a single partition.";

        public const string DeleteAllFileConfirmation = "You want to remove all the File Information. \nAre you sure? ";

        public const string DeleteAllManualFileConfirmation = "You want to remove all the Manual File Information. \nAre you sure? ";

        public const string FailureMD5SHA256 = "Please generate MD5/SHA256 key.";

        //// Strings related to Execution state across the tabs
        public const string ExecutionStateValidatingSize = "ValidatingSize";

        public const string ExecutionStateValidatingISO = "ValidatingISO";

        /// <summary>
        /// static readonly rather than const, so its value is read at run time. It therefore cannot
        /// serve as a switch case label or attribute argument. Unlike the other execution-state
        /// keys, its text contains spaces.
        /// </summary>
        public static readonly string ExecutionStateValidatingUSBKey = "Validating USB key";

        public const string ExecutionStatePartitioning = "Partitioning";

        public const string ExecutionStateFormatting = "Formatting";

        /// <summary>
        /// Alias holding the same string as ExecutionStateFormatting. Because it copies a const, it
        /// has that value from the start, whatever the initialization order.
        /// </summary>
        public  static readonly string ExecutionStateFormating = ExecutionStateFormatting;

        public const string ExecutionStateCoping = "Copying";

        public const string ExecutionState = "...";

        public const string SuccessUsbKey = "USB Key created successfully, updated META/DDDT.INI file.";

        public const string FailureCreateUsbKey = "An error occurred while copying files to USB Key. Please restart the process.";

        public const string FailurePartitionUsbKey = "Failed to create partitions.Please try again.";

        public const string FailureFormatUsbKey = "Failed to format partitions.Please try again.";

        public const string FailureCopyUsbKey = "Failed to copy files to USB key.";

        public const string RecoveryUsbKey = "The Recovery USB key has been removed or is no longer available. Please try again.";

        /// <summary>
        /// Takes two arguments, in order. string.Format(CheckPartition, 512, 2) gives "Please
        /// specify partition size of 512 MB for partition ID#2 ", including the trailing space.
        /// </summary>
        public const string CheckPartition = "Please specify partition size of {0} MB for partition ID#{1} ";

        public const string RecoveryProcessAborted = "Recovery process has been cancelled by user.Please restart the process.";

        /// <summary>
        /// The leading space lets a number be followed directly by the unit: 16 + GBText gives "16
        /// GB", and MBText works the same way.
        /// </summary>
        public const string GBText = " GB";

        public const string MBText = " MB";

        public const string IsoFile = "ISO file ";

        public const string IsoLocationExist = "Recovery file {0} does not exist in the specified location.";

        public const string FailedtoRetriveUSB = "Problem occurred when retrieving USB drives.";

        /// <summary>
        /// FAT32 records a file's size in 32 bits, so its largest file is 4294967295 bytes, one
        /// less than 4L * GB.
        /// </summary>
        public const string FileSizeGreaterforFAT32 = "File with size > 4 GB is not supported for FAT32 Partition. Recovery creation process is aborted.";

        /// <summary>
        /// {0} is the partition size and {1} the USB capacity, both in GB.
        /// string.Format(PartitionSizeExceedsUSBsize, 64, 32) reports that 64 GB exceeds the 32 GB
        /// capacity.
        /// </summary>
        public const string PartitionSizeExceedsUSBsize = "Partition size {0} GB exceed the USB capacity {1} GB. Please use proper USB key or change the partition size.";

        public const string CalculatingFile = "Calculating files .....";

        public const string Verifying = "Verifying ";

        public const string Valid = "Valid";

        public const string Invalid = "Invalid";

        public const string EmptyUsb = "Selected USB key is empty.";

        /// <summary>
        /// The \n separates the heading from the list of failing files shown after it.
        /// </summary>
        public const string UsbValidationFailed = "USB validation failed.\nList of files that failed MD5 check are displayed below:";

        public const string SuccessValidateUsb = "Selected USB key is valid.";

        public const string LSTFilesNotFound = "LST files does not exist in the location.";

        public const string InvalidLSTFile = "LST file associated with the usb key is corrupted.";

        /// <summary>
        /// {0} names the required LST file and is inserted after "Required".
        /// </summary>
        public const string RequiredLSTFileNotFound = "Required {0} LST file does not exist in the selected location.";

        public const string EmptyLSTfiles = "Please browse for LST files.";

        public const string InvalidLSTfiles = "Please select valid LST files.";

        public const string SucessToUpdateOS = "Successfully Updated Operating System";

        public const string FailedToUpdateOS = "Failed to updated Operating System";

        public const string DuplicateOsName = "Operating System Name is Duplicate";

        public const string OK = "OK";

        public const string COLON = ":";

        public const string BothIsoandZipExists = "META file has both ISO and Mddular files, which is invalid";

        public const string BothISOandOtherFilesExist = "META file has both ISO and Modular files, which is invalid";

        public const string CertKey = "MIID8jCCAtqgAwIBAgIEViC99jANBgkqhkiG9w0BAQUFADCBuTEhMB8GCSqGSIb3DQEJARYSZ2RpaGVscEBsZW5vdm8uY29tMQswCQYDVQQGEwJVUzEXMBUGA1UECAwOTm9ydGggQ2Fyb2xpbmExFDASBgNVBAcMC01vcnJpc3ZpbGxlMQ8wDQYDVQQKDAZMZW5vdm8xKjAoBgNVBAsMIUdsb2JhbCBEZXZlbG9wbWVudCBJbmZyYXN0cnVjdHVyZTEbMBkGA1UEAwwSTGVub3ZvIChVU0EpLCBJbmMuMCAXDTE1MTAxNjA5MDcxMVoYDzIxMTUxMDE2MDkwNzExWjCBuTEhMB8GCSqGSIb3DQEJARYSZ2RpaGVscEBsZW5vdm8uY29tMQswCQYDVQQGEwJVUzEXMBUGA1UECAwOTm9ydGggQ2Fyb2xpbmExFDASBgNVBAcMC01vcnJpc3ZpbGxlMQ8wDQYDVQQKDAZMZW5vdm8xKjAoBgNVBAsMIUdsb2JhbCBEZXZlbG9wbWVudCBJbmZyYXN0cnVjdHVyZTEbMBkGA1UEAwwSTGVub3ZvIChVU0EpLCBJbmMuMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnJL6jmJoKjnvi3Ri7eiVzm+FbEZy8OZMvx09fpwgNUP0LeK1dY/c14R6SwpgdLAI6tg5IEp0N7gBlvHIZT+mzWkU3JxoGv6i8YlGHZ1VzZK3rjK7LYiqANJnNVtZdz3B1KwUcuzkKJq49+4QM8EMKDhmBYPdsc0asmxeKXI85B6vXl2pE4bg4QK5WaBaI2rvrpm8mxcXdGBjCDiWgWgsREs12HN5fe0+aaJkGOFYUHW5MWRrzc95wN10r+EDqd/VdAsZE8nHkDQmPRTqITgNBFEtpkp01WOaiVgo2VOF9cA4NMi7UTJjju8frOLJVrMknCS/QdfHhr6942HqOV0UuQIDAQABMA0GCSqGSIb3DQEBBQUAA4IBAQB99CLaGVUGvkG4F8/0doMy/cQXkGG5k2Adejvgy7F6cR8zV2EXR9lOFvAn5C9oB9B4i+xit+LA11fqp4VOerhgZez0UvsKNYgsqWL+QOxq71/4sPsYkEhsfPdxweRZn54pcNdqYaJwt0F0GteMaPq0nzWpLyda7QtRnuBAeB2H9zI0K1N6DTom3ySip+nw+5TZTu0CaGRhGOn+lYK+AI3pc9JtWm9s/2k5iIrkpoL7lENWkB93tOOJNY7kPWKZ4Ar841pAnqtXI7pBxbsaZtUz+ytWiJDUV+Tn5YYCyuXieniG19nDZ4zquS3Q90VaZnU7b+IQjyr+HbLgdETG26ih";

        public const string SignatureInvalid = "Please use a valid Meta file";

        /// <summary>
        /// Omits the closing '&gt;', so a plain text search finds the opening tag whether or not it
        /// carries attributes, for example both "&lt;Signature&gt;" and "&lt;Signature
        /// xmlns=…&gt;". It also matches any longer element name that begins with "Signature".
        /// </summary>
        public const string SignatureText = "<Signature";

        public const string Signature = "Signature";

        public const string Certificate = "X509Certificate";

        public const string DMT = "DMT";

        public const string UCT = "UCT";

        public const string LoginPageTitle = "Login";

        public const string MainPage = "MainPage";

        public const string DownloadLocationPageTitle = "DownloadLocation";

        public const string OrderPageTitle = "Orders";

        public const string DownloadStatusPageTitle = "DownloadStatus";

        public const string UsbProgressRequest = "usbProgressRequest";

        /// <summary>
        /// These XML file names come in request/response pairs for each service exchange. The
        /// lower-camel *Type strings further down are separate values without the .xml suffix.
        /// </summary>
        public const string DownloadRequest = "DownloadRequest.xml";

        public const string DownloadResponse = "DownloadResponse.xml";

        public const string EntitlementResponse = "EntitlementResponse.xml";

        public const string EntitlementRequest = "EntitlementRequest.xml";

        public const string DownloadProgressRequestPause = "DownloadProgressRequestPause.xml";

        public const string DownloadProgressRequestResume = "DownloadProgressRequestResume.xml";

        public const string DownloadProgressRequestCancel = "DownloadProgressRequestCancel.xml";

        public const string DownloadProgressRequestStart = "DownloadProgressRequestStart.xml";

        public const string DownloadProgressRequestDownloadComplete = "DownloadProgressRequestDownloadComplete.xml";

        public const string DownloadProgressRequestOrderComplete = "DownloadProgressRequestOrderComplete.xml";

        public const string DownloadProgressPauseResponse = "DownloadProgressPauseResponse.xml";

        public const string DownloadProgressResumeResponse = "DownloadProgressResumeResponse.xml";

        public const string DownloadProgressCancelResponse = "DownloadProgressCancelResponse.xml";

        public const string DownloadProgressStartResponse = "DownloadProgressStartResponse.xml";

        public const string DownloadProgressDownloadCompleteResponse = "DownloadProgressDownloadCompleteResponse.xml";

        public const string DownloadProgressOrderCompleteResponse = "DownloadProgressOrderCompleteResponse.xml";

        public const string ErrorDetailsRequest = "ErrorDetailsRequest.xml";

        public const string ErrorDetailsResponse = "ErrorDetailsResponse.xml";

        public const string RegenerateResponse = "RegenerateResponse.xml";

        public const string RegenerateRequest = "RegenerateRequest.xml";

        public const string AWSResponse = "AWSResponse.xml";

        public const string EntitlementRequestType = "entitlementRequest";

        public const string EntitlementResponseType = "entitlementResponse";

        public const string DownloadRequestType = "downloadRequest";

        public const string DownloadResponseType = "downloadResponse";

        public const string DownloadProgressRequestType = "downloadProgressRequest";

        public const string RegenerateRequestType = "regenerateUrlRequest";

        public const string InternetFailure = "Communication with the Evritra Support site has been interrupted. Ensure you have an active internet connection and try again.";

        public const string DDSCommunicationFailure = "Communication with the Evritra Support site has been interrupted.Ensure Evritra Support site is running successfully.";

        public const string AuthenticationFailed = "Authentication Failed.";

        public const string FormattingFailed = "Failed to format partitions. Please try again.";

        public const string ISOFileNotExist = "Recovery file {0} does not exist in the same location as the META file.";

        public const string InvalidISOFile = "Recovery file {0} has been corrupted.  Therefore, the recovery-media creation process is being canceled.";

        public const string InvalidMETAFile = "Recovery META file could not be validated. Please try another file.";

        public const string NoRemovableDrive = "Please connect a Removable USB drive.";

        public const string USBRemoved = "The USB key has been removed or is no longer available. Please try again.";

        public const string FileNotFound = "You have confirmed to delete the files. But the files are not present in expected location. They may have been manually deleted or moved to different location.";

        public const string InsufficientPartitionStorage = "The specified partition size does not match the requirements.";

        /// <summary>
        /// A static field, not a const, initialized from InsufficientPartitionStorage. Reassigning
        /// it changes only this field.
        /// </summary>
        public static string InsufficientPartitionSize = InsufficientPartitionStorage; 

        public const string MD5orCRCValidationFailed = "Recovery files validation failed. ";

        /// <summary>
        /// Convert.ToString(char, IFormatProvider) turns the single heavy-cross character into a
        /// one-character string. The culture has no effect on a char, so the result equals
        /// char.ToString(), which SuccessSymbolText uses.
        /// </summary>
        public static string FailureSymbolText = Convert.ToString('✖', CultureInfo.InvariantCulture);

        /// <summary>
        /// Holds the same one-character value as CheckSymbol. They are separate fields, so
        /// reassigning one leaves the other as it was.
        /// </summary>
        public static string SuccessSymbolText = '✔'.ToString();
      
        #endregion  //End of #region Constants
        public static int FAT32MaxPartitionSize = 32768;

        public static string ToolVersion = "4.0.3.6";

        /// <summary>
        /// The service endpoints are static fields rather than consts, so they can be reassigned at
        /// run time and readers see the current value. Each holds a full address, while
        /// LocalServiceHostAddr holds only the base with a trailing slash.
        /// </summary>
        public static string LocalServiceEntitlement = "https://dds.example/dds/services/entitlement";

        public static string LocalServiceDownload = "https://dds.example/dds/services/download";

        public static string LocalServiceDownloadProgress = "https://dds.example/dds/services/downloadProgress";

        public static string LocalServiceRegenrate = "https://dds.example/dds/services/regenerateUrl";

        public static string LocalServiceUsbProgress = "https://dds.example/dds/services/usbProgress";

        public static string LocalServiceToolVersion = "https://dds.example/dds/services/getDMUCTVersion";

        /// <summary>
        /// A flag separate from the address strings: assigning it does not change the scheme
        /// written in those addresses, and changing an address does not change it.
        /// </summary>
        public static bool LocalServiceHttps = true;

        public static string LocalServiceHostAddr = "https://dds.example/";

        public static string LocalServiceLanguage = "";

        public const string DefaultDownloadLocation = @"C:\Downloads";

        /// <summary>
        /// Starts as the const default and may be reassigned, while DefaultDownloadLocation keeps
        /// the initial path.
        /// </summary>
        public static string DownloadLocation = DefaultDownloadLocation;

        /// <summary>
        /// These extensions include the leading dot, so they append directly to a full file name:
        /// "a.iso" + tmpfileext gives "a.iso.ddttmp".
        /// </summary>
        public static string tmpfileext = ".ddttmp";

        public static string cfgfileext = ".ddtcfg";

        public static string progressfileext = ".prg";

        /// <summary>
        /// Computed once, for the current user's roaming application-data folder. Concatenation
        /// works because UserRoamingDataFolder starts with a backslash. Path.Combine would instead
        /// treat that rooted second part as the whole result and drop the folder.
        /// </summary>
        public static string userRomingFolderRootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + UserRoamingDataFolder;

        public static string RegisterURL = "https://passport.example/wauthen/register.jsp";

        public static string ForgotURL = "https://passport.example/wauthen/resetpassword.jsp";

        public static string ESupportURL = "http://support.example";

        public static string UserguideURL = "https://support.example/documents/ht103653#factory";

        public static string MachineBrand = "brand";

        public static string MachineType = "Laptop";

        /// <summary>
        /// Starts as null until some code assigns it, so readers must handle null.
        /// </summary>
        public static string MachineClientID = null;

        public static string USBBrand = "UnKnown";

        /// <summary>
        /// The size is kept as a string ("0" at start), so numeric use requires parsing.
        /// </summary>
        public static string USBSize = "0";

        /// <summary>
        /// Rate suffixes with a leading space, appended after a number as GBText and MBText are.
        /// </summary>
        public const string KBPS = " kb/sec";

        public const string MBPS = " mb/sec";

        public const string Worker1 = "Worker 1";
        public const string Worker2 = "Worker 2";

      

        public const string ProgressText = "Progress";

        public const string DdsCfgFileName = "DdsCfg.xml";

        /// <summary>
        /// Scheme prefixes including the "//", so HTTPS + "host/" forms a base address without
        /// further separators.
        /// </summary>
        public const string HTTPS = "https://";

        public const string HTTP = "http://";

        /// <summary>
        /// Starts with a backslash like UserRoamingDataFolder, so it joins a base folder by
        /// concatenation, not through Path.Combine.
        /// </summary>
        public static string UserRoamingLogDataFolder = "\\Evritra\\USBRecoveryCreator\\Log";

        /// <summary>
        /// Alias whose value comes from the const FileDialogRmfFilter. Being a static field, it can
        /// later be reassigned independently.
        /// </summary>
        public static string FileDialogFilter = FileDialogRmfFilter;

        public static string METAFileType = MetaFileType;

        /// <summary>
        /// Lower-case, unlike ExtensionIni (".INI").
        /// </summary>
        public static string INIFileType = ".ini";

        /// <summary>
        /// A plain letter X, which differs from the heavy-cross character in FailureSymbolText.
        /// </summary>
        public static string CrossSymbol = 'X'.ToString();

        public static string ExclamatorySymbol = '!'.ToString();

        public static string QuestionSymbol = '?'.ToString();

        public static string CheckSymbol = '✔'.ToString();

        /// <summary>
        /// The same values as WMDeviceChange, DBTDeviceArrival, DBTDeviceQueryRemove,
        /// DBTDeviceRemoveComplete and DBTDevTypeVolume, under the Win32 header spellings. Either
        /// set compares equal in a message handler.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVTYP_VOLUME = 0x00000002;

        /// <summary>
        /// Path.Combine inserts the separator between the machine-wide common application-data
        /// folder and the relative subpath. Unlike the roaming paths, this location is shared by
        /// every user of the machine.
        /// </summary>
        public static string logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra\\Recovery");

        public const string INIFileContentsHeading = "FileContents";
        public const string Missing = "Missing";
        public const string FailedToExtractZip = "Failed to extract file: {0}";

       
        public const string INIFileContentKey = "FileContent";

        public const string OsTagFileName = "os.tag";

        public const string UntrustedSource = "This application is not signed by Evritra and is not permitted to run. Please download the application from Evritra again";
        	
        public const string ToolExit = "Exit";

        public const string KeyRNR = "RNR";
        public const string KeyRecoveryCD = "RecoveryCD";
        public const string ExtractRecoveryCD = "Yes";
        public const string ExtractRNR = "Extract";

        public const string KeyModuleThis = "ModuleThis";
        public const string KeyModuleName = "ModuleName";
        public const string KeyModuleType = "ModuleType";
        public const string KeyTargetPart = "TargetPart";
        public const string KeyPassword = "Password";

        public const string BootModuleType = "USBRecovery";
        public const string BootTargetPart = "USBEFIBOOT";
        /// <summary>
        /// Begins with a backslash. As the second argument to Path.Combine it would come back alone
        /// as a rooted path, so it joins a drive or folder by concatenation.
        /// </summary>
        public const string DefualtCopyPath = "\\RECOVERY";

        public const string AODFilesNotFound = "Recovery file {0} does not exist in the location.";

        public const string InvaildAOD = "Invalid AOD {0} file.";


        public const string EmptyModularFiles = "Please provide partition, file and manual file information.";

      
        public const string NoCRIFiles = "There are no CRI files to Parse";
              


        public const string SaveCommandMetafile = "Successfully created new META file.";

        public const string FailureCommandSaveMetafile = "Failed to create META file.";

        public const string GenerateCRC = "GenerateCRC";
        public const string GenerateSHA = "GenerateSHA";
        public const string GenerateManualSHA = "GenerateManualSHA";
        public const string GenerateManualCRCKey = "GenerateManualCRC";

        public const string NoManualFileinfoinMETA = "This META file has no Manual File information. \n Please select a valid META file";

        public const string Filecountnotmatch = "Number of files in USB is not matching with files list in META file.";

        public const string SelectMETA = "Please select a META file";

        public const string SelectValidMETA = "Please select a valid META file";

        /// <summary>
        /// CDATA delimiters: XML parsers take the text between them literally. The enclosed text
        /// must not itself contain the closing sequence "]]&gt;".
        /// </summary>
        public const string CdataOpenTag = "<![CDATA[";

        public const string CdataCloseTag = "]]>";

        /// <summary>
        /// Progress codes: this one is 1, and the multi-member declaration that follows continues
        /// with 2 through 7 in the order the names are written.
        /// </summary>
        public const int Decryptioncomplete = 0x1;

        public const int ValidationDone = 0x2,
            USBkeysizeOrbrand = 0x3, USBpartitioning = 0x4, USBformatting = 0x5,
            Copyfile = 0x6, USBcreationfinished = 0x7;

        /// <summary>
        /// Failure codes are negative, so the sign alone separates them from the positive progress
        /// codes. Zero belongs to neither set.
        /// </summary>
        public const int Filenotfound = -0x1, Permissions = -0x2, Configuration = -0x3, FileExpired = -0x4;

        public const string CancelDownload = "You are currently downloading this order in the other system.Do you want to Cancel that download ?";

        public const string INPROGRESS = "IN PROGRESS";

        #region Constants

        /// <summary>
        /// static readonly fixes only the array reference, not its elements: assigning Format[0]
        /// changes the entry for every reader. FileSystemType holds the same two entries in a
        /// separate array.
        /// </summary>
        public static readonly string[] Format = { "FAT32", "NTFS" };

        public static readonly string[] SizeFormat= { "MB", "KB" };

        public static string FeedbackURL = "https://pcsupport.example/recovery/email";

        public static string HelpURL = "https://support.example/documents/ht103653";

       
        public static string SourcePathFolder = "Please select a valid Folder path";

        public static string MessageForAllControls = "Please select Folder path and atleast one port";

        public static string MultipleInformationMissing = "Some of the fields are either missing or invalid. Please provide valid information.";

        public static string FRUPNFileMissing = "Please select FRUPN File(.rmf).";

        public static string PortSelection = "Please select atleast one port";

        public static string NonRemovablePortSelection = "Selected drive is Non-Removable. Please deselect {0} port";

        public static string PortMultiSelection = "One or many ports are selected multiple times. Please select unique ports for each FRUPN file.";

        public static string PortUnavailable = "One or more of selected drive is unavailable";

        /// <summary>
        /// Alias initialized from the const InvalidMETAFile; reassigning it does not affect the
        /// const.
        /// </summary>
        public static string CorruptedMETAFile = InvalidMETAFile;

        public static string InvalidMETAFileType = "Please select .RMF file.";

        public static string NetworkPath = "The network path was not found.";

        public static string METANotFound = "META file not found";

        public static string ValidMETAFile = "META file validated";

        public static string InValidConfigurationHeading = "Invalid Configuration file";

        public static string InValidConfiguration = "Create new configuration file.";

        public static string DriveDetectionError = "Unable to detect attached drives";

        public static string NoUSBFound = "Please connect a Removable drive";

        public static string USBUnplugged = USBRemoved;

        /// <summary>
        /// {0} takes the capacity including its unit, for example
        /// string.Format(InsufficientUSBStorage, "16" + GBText) gives "…minimum 16 GB storage
        /// capacity."
        /// </summary>
        public static string InsufficientUSBStorage = "Please select USB drive with minimum {0} storage capacity.";

        public static string CreatePartitions = "Create Partitions";

        public static string ISOFilenotFound = ISOFileNotExist;

        public static string CorruptedISO = "Recovery file {0} has been corrupted. Therefore, the recovery-media creation process is being cancelled.";

        public static string EmptyISO = "Recovery file {0} is empty/invalid. The recovery-media creation process is being canceled.";

        public static string ISOnotfoundforDelete = "ISO files are not present in expected location. They may have been manually deleted or moved to different location.";

        public static string SuccessfullyCreated = "USB Key created successfully.";

        public static string DeleteISOInformation = "Once you delete the ISO files you will not be able to re-create the USB key.";

        public static string PartitionFailed = "Unable to make partiitons in USB Key";

        public static string NoActivePartition = "Partition is not marked active";

        public static string FormatFailed = "Unable to Format USB key";

        public static string CopyFailed = "An error occurred while copying files to USB key. Please restart the Copy process.";

        public static string Driveisinuse = "The selected USB key is already in use.";

        public static string InvalidUSBDrive = "Please select valid Removable USB drive";

        public static string CorruptedINIFile = "INI file could not be validated. Please try another file";

        public static string InvalidINIFileType = "Please select .INI file";

        public static string ININotFound = "INI file not found";

        public static string SinglePartitionVolumeName = "EvritraUSBRevocery";

        public static string SuccessfullyPartitioned = "Partitions created successfully";

        public static string SuccessfullyISOValidated = "Successfully validated Recovery ISO files";

        public static string ISOFilenotFoundwithEXE = "Recovery file {0} does not exist in the location of Tool.";

        public static string ISOFilenotFoundwithINI = "Recovery file {0} does not exist in the location of INI file.";

        public static string FileSizeExceededwithFAT32 = "A file with a size greater than 4GB is not supported in FAT32 partition. Therefore, the recovery-media creation process is being canceled.";

        public static string PathTooLong = "The file path is too long. Please use a different path.";

        public static int BufferSize = 8;

        public static bool IsDMT = true;

        public static bool IsExtensiveLog = false;

        public static bool IsSelectRecoveryTab = true;

        public static string ZiporModularFilenotfoundforDelete = " Recovery file(s) are not present in expected location. They may have been manually deleted or moved to different location.";

        public static string DeleteZIPInformation = "Once you delete the recovery you will not be able to re-create the USB key.";

        public static string SuccessfullyZIPValidated = "Successfully validated recovery zip and other files";

        /// <summary>
        /// An MD5 digest is 16 bytes, so its hexadecimal text is 32 characters long. SHA-256 is 32
        /// bytes, so its text is 64 characters.
        /// </summary>
        public static int MD5Length = 32;

        public static int SHA256Length = 64;

        /// <summary>
        /// The leading backslash means appending it to a folder path that has no trailing separator
        /// yields a valid path: "D:\Logs" + InvalidMD5CRCLogFile gives
        /// "D:\Logs\InvalidMD5CRCLogFile.txt".
        /// </summary>
        public static string InvalidMD5CRCLogFile = @"\InvalidMD5CRCLogFile.txt";

        public static string BrowserIe = "iexplore";

        public static readonly string[] FileSystemType = { "FAT32", "NTFS" };

        public static bool IsFRUAddVisible = false;

        public static bool IsModular = false;

        public static bool IsCommandline = false;

        /// <summary>
        /// Starts as "KB", one of the two entries in SizeFormat.
        /// </summary>
        public static string SizeType = "KB";

        /// <summary>
        /// Holds the same 64 as SHA256Length, but as a separate field, so changing one does not
        /// change the other.
        /// </summary>
        public static int SHALength = 64;
        public static int CRCLength = 4;

        public static string DownloadingOS = "OS";
        public static string DownloadingMType = "MType";
        /// <summary>
        /// Both start as null until assigned, so readers must handle null.
        /// </summary>
        public static string OrderNo = null;
        public static string FrupnNo = null;
        
      
        public static string FinalSource = "";
        public static string FinalSourceName = "";
        /// <summary>
        /// Held as the string "1" rather than a number, so arithmetic on it needs parsing.
        /// </summary>
        public static string FinalSourceSpeed = "1";

        public static bool IsCertificateValid = true;
       
        /// <summary>
        /// Counters start at 1, 1 and 0 and keep those values until some code reassigns them.
        /// </summary>
        public static int CoreCount = 1;
        public static int PhysicalMemory = 1;
        public static int ThreadstoCreate = 0;
        #endregion
        public static string Manufacturer = "Evritra";

        public static string SystemModel = "model";



    }
}
