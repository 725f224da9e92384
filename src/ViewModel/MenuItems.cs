using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// One step of the step list of the main window, and the helper that marks the current step.
    /// </summary>
    public class MenuItems : BaseViewModel
    {
        #region Fields

        private bool _isCurrent;

        #endregion

        #region Properties

        /// <summary>
        /// Name of the step, as passed to ShowHide (e.g. "Login", "SelectUSB").
        /// </summary>
        public string Step { get; set; }

        /// <summary>
        /// Text shown for the step.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Whether this step is the current one.
        /// </summary>
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                _isCurrent = value;
                OnPropertyChanged("IsCurrent");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Marks the step as the current one in the step list; on the BurnUSB screen also shows that step's part.
        /// </summary>
        /// <param name="mainVM">the main view model</param>
        /// <param name="step">name of the step</param>
        public void ShowHide(MainViewModel mainVM, string step)
        {
            foreach (MenuItems item in mainVM.MenuList)
            {
                item.IsCurrent = item.Step == step;
            }

            if (mainVM.objBurnUSBVM != null
                && (step == Constants.SelectRecoveryTab || step == Constants.SelectUSBTab || step == Constants.CreateUSBTab))
            {
                mainVM.objBurnUSBVM.SelectRecoveryVisibility = step == Constants.SelectRecoveryTab ? "Visible" : "Collapsed";
                mainVM.objBurnUSBVM.SelectUSBVisibility = step == Constants.SelectUSBTab ? "Visible" : "Collapsed";
                mainVM.objBurnUSBVM.CreateUSBVisibility = step == Constants.CreateUSBTab ? "Visible" : "Collapsed";
            }
        }

        #endregion
    }
}
