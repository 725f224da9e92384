using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using USBRecoveryCreator.View;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// View model of the main window: the current screen, the step list, the loader and the message flyout.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        #region Fields

        private FrameworkElement _contentControlView;

        private string _isLoaderVisible = "Hidden";

        private string _isMenuItemsVisible = "Hidden";

        private bool _isMessageFlyoutVisible;

        private bool _isGridTabStop = true;

        private bool _isGridEnabled = true;

        #endregion

        #region Static members

        /// <summary>
        /// The DDM shared by the screens (entitlement, download response, requests).
        /// </summary>
        public static DDM GlobalDDMObject = new DDM();

        /// <summary>
        /// Free space of the disk holding a folder (kernel32).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
                                                     out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Whether a network connection is available.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the main view model; the first screen is Options.
        /// </summary>
        public MainViewModel()
        {
            MessageBoxVM = new MessageBoxViewModel(this) { objDDM = GlobalDDMObject };
            resourceDictionary = new ResourceDictionary();
            if (SystemParameters.HighContrast)
            {
                resourceDictionary.Source = new Uri("/View/Themes/HighContrastThemeDictionary.xaml", UriKind.Relative);
            }
            else
            {
                resourceDictionary.Source = new Uri("/View/Themes/StandardStyles.xaml", UriKind.Relative);
            }
            ContentControlView = new Options { DataContext = new OptionsViewModel(this) };
        }

        #endregion

        #region Properties

        /// <summary>
        /// View model of the message flyout.
        /// </summary>
        public MessageBoxViewModel MessageBoxVM { get; set; }

        /// <summary>
        /// View model of the BurnUSB screen, when it is open.
        /// </summary>
        public BurnUSBViewModel objBurnUSBVM { get; set; }

        /// <summary>
        /// View model of the order list screen.
        /// </summary>
        public OrderListViewModel objOrderListVM { get; set; }

        /// <summary>
        /// View model of the download status screen.
        /// </summary>
        public DownloadStatusViewModel DownloadStatusVM { get; set; }

        /// <summary>
        /// Brushes of the current theme.
        /// </summary>
        public ResourceDictionary resourceDictionary { get; set; }

        /// <summary>
        /// Folder the recovery files are downloaded to.
        /// </summary>
        public string Downloadlocation { get; set; }

        /// <summary>
        /// Steps of the step list.
        /// </summary>
        public ObservableCollection<MenuItems> MenuList { get; } = new ObservableCollection<MenuItems>();

        /// <summary>
        /// The current screen.
        /// </summary>
        public FrameworkElement ContentControlView
        {
            get { return _contentControlView; }
            set
            {
                _contentControlView = value;
                OnPropertyChanged("ContentControlView");
            }
        }

        /// <summary>
        /// Loader visibility ("Visible"/"Hidden").
        /// </summary>
        public string IsLoaderVisible
        {
            get { return _isLoaderVisible; }
            set
            {
                _isLoaderVisible = value;
                OnPropertyChanged("IsLoaderVisible");
            }
        }

        /// <summary>
        /// Step list visibility ("Visible"/"Hidden").
        /// </summary>
        public string IsMenuItemsVisible
        {
            get { return _isMenuItemsVisible; }
            set
            {
                _isMenuItemsVisible = value;
                OnPropertyChanged("IsMenuItemsVisible");
            }
        }

        /// <summary>
        /// Whether the message flyout is shown.
        /// </summary>
        public bool IsMessageFlyoutVisible
        {
            get { return _isMessageFlyoutVisible; }
            set
            {
                _isMessageFlyoutVisible = value;
                OnPropertyChanged("IsMessageFlyoutVisible");
            }
        }

        /// <summary>
        /// Whether the current screen takes part in tab navigation.
        /// </summary>
        public bool IsGridTabStop
        {
            get { return _isGridTabStop; }
            set
            {
                _isGridTabStop = value;
                OnPropertyChanged("IsGridTabStop");
            }
        }

        /// <summary>
        /// Whether the current screen is enabled.
        /// </summary>
        public bool IsGridEnabled
        {
            get { return _isGridEnabled; }
            set
            {
                _isGridEnabled = value;
                OnPropertyChanged("IsGridEnabled");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the step list ("DMT" = the download steps, "UCT" = the create-USB steps), shows it and makes its first step current.
        /// </summary>
        /// <param name="menuType">"DMT" or "UCT"</param>
        public void CreateMenu(string menuType)
        {
            MenuList.Clear();
            if (menuType == "DMT")
            {
                AddMenuItem("Login", App.LanguageInfo["txtSignIn"]);
                AddMenuItem("Select Orders", App.LanguageInfo["SelectOrder"]);
                AddMenuItem("Select download location", App.LanguageInfo["txtSelectDownload"]);
                AddMenuItem("Download Status", App.LanguageInfo["txtDownload"]);
                AddMenuItem(Constants.SelectUSBTab, App.LanguageInfo["txtSelectUSB"]);
                AddMenuItem(Constants.CreateUSBTab, App.LanguageInfo["txtCreateRecoveryUSB"]);
            }
            else if (menuType == "UCT")
            {
                AddMenuItem(Constants.SelectRecoveryTab, App.LanguageInfo["txtSelectRecovery"]);
                AddMenuItem(Constants.SelectUSBTab, App.LanguageInfo["txtSelectUSB"]);
                AddMenuItem(Constants.CreateUSBTab, App.LanguageInfo["txtCreateRecoveryUSB"]);
            }
            IsMenuItemsVisible = "Visible";
            if (MenuList.Count > 0)
            {
                new MenuItems().ShowHide(this, MenuList[0].Step);
            }
        }

        /// <summary>
        /// Adds one step to the step list.
        /// </summary>
        private void AddMenuItem(string step, string text)
        {
            MenuList.Add(new MenuItems { Step = step, Text = text });
        }

        #endregion
    }
}
