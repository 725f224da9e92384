using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.ViewModel;

namespace USBRecoveryCreator
{
    /// <summary>
    /// The application: loads the texts and the setting, then shows the window or runs the command line.
    /// </summary>
    public partial class App : Application
    {
        #region Fields

        /// <summary>
        /// Texts of the user interface, by key (from Language/en-US.xml).
        /// </summary>
        public static Dictionary<string, string> LanguageInfo;

        /// <summary>
        /// Section in which the last failure happened.
        /// </summary>
        public static string failureSource;

        /// <summary>
        /// Address the support-site addresses of Constants start with, replaced by DdsCfg.xml.
        /// </summary>
        private const string DefaultServiceAddress = "https://dds.example/";

        /// <summary>
        /// The operations of BurnUSBViewModel.BurnUSBCommandLine.
        /// </summary>
        private static readonly string[] Operations =
        {
            "FullMETA", "ValidateMETA", "CreateMETA", "PartitionMETA", "SinglePartition",
            "FullINI", "PartitionINI", "ValidateINI", "CreateINI", "ValidateUSB"
        };

        /// <summary>
        /// Attaches the process to the console of its parent (-1).
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        private const int ATTACH_PARENT_PROCESS = -1;

        #endregion

        #region Methods

        /// <summary>
        /// Loads the texts, applies DdsCfg.xml, then shows the main window (no arguments) or runs the command line.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("USBRecoveryCreator.Language.en-US.xml"))
            {
                LanguageInfo = LanguageParser.ParseLanguageXML(stream);
            }

            ApplyDdsCfg();

            if (e.Args.Length == 0)
            {
                new MainWindow { DataContext = new MainViewModel() }.Show();
            }
            else
            {
                RunCommandLine(e.Args);
            }
        }

        /// <summary>
        /// When DdsCfg.xml is beside the exe, puts its address in place of the support-site address of Constants.
        /// Format: &lt;DdsCfg&gt;&lt;Address&gt;http://127.0.0.1:8085/&lt;/Address&gt;&lt;/DdsCfg&gt;
        /// </summary>
        private static void ApplyDdsCfg()
        {
            try
            {
                string cfgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.DdsCfgFileName);
                if (!System.IO.File.Exists(cfgPath))
                {
                    return;
                }
                string address = XDocument.Load(cfgPath).Root.Element("Address").Value.Trim();

                Constants.LocalServiceEntitlement = ReplaceAddress(Constants.LocalServiceEntitlement, address);
                Constants.LocalServiceDownload = ReplaceAddress(Constants.LocalServiceDownload, address);
                Constants.LocalServiceDownloadProgress = ReplaceAddress(Constants.LocalServiceDownloadProgress, address);
                Constants.LocalServiceRegenrate = ReplaceAddress(Constants.LocalServiceRegenrate, address);
                Constants.LocalServiceUsbProgress = ReplaceAddress(Constants.LocalServiceUsbProgress, address);
                Constants.LocalServiceToolVersion = ReplaceAddress(Constants.LocalServiceToolVersion, address);
                Constants.LocalServiceHostAddr = ReplaceAddress(Constants.LocalServiceHostAddr, address);
                Logger.Log("Support site address set from " + Constants.DdsCfgFileName + ": " + address);
            }
            catch (Exception ex)
            {
                Logger.Log("There was error reading " + Constants.DdsCfgFileName);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was error reading " + Constants.DdsCfgFileName, ex);
                }
            }
        }

        /// <summary>
        /// Replaces the leading default support-site address of a URL.
        /// </summary>
        private static string ReplaceAddress(string url, string address)
        {
            return url.StartsWith(DefaultServiceAddress, StringComparison.OrdinalIgnoreCase)
                ? address + url.Substring(DefaultServiceAddress.Length)
                : url;
        }

        /// <summary>
        /// Runs an operation of the command line; the operation ends the program with its return code.
        /// </summary>
        /// <param name="args">operation and its arguments</param>
        private void RunCommandLine(string[] args)
        {
            AttachConsole(ATTACH_PARENT_PROCESS);
            string operation = args[0];

            if (!Operations.Contains(operation))
            {
                Console.WriteLine();
                Console.WriteLine("Usage: USBRecoveryCreator.exe <Operation> /m:<file.rmf> | /i:<file.ini> | /d:<image.iso> /t:<drive letter> [/l:<log file>] [/w:<folder>]");
                Console.WriteLine("Operations: " + string.Join(", ", Operations));
                Shutdown((int)applicationExitCode.Failure);
                return;
            }

            Constants.IsDMT = false;
            BurnUSBViewModel burnUSBVM = new BurnUSBViewModel(new MainViewModel(), new DDM());
            string[] operationArgs = args.Skip(1).ToArray();

            BackgroundWorker commandLineWorker = new BackgroundWorker();
            commandLineWorker.DoWork += (sender, e) => burnUSBVM.BurnUSBCommandLine(operation, operationArgs, e);
            commandLineWorker.RunWorkerAsync();
        }

        #endregion
    }
}
