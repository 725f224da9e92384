using System.ComponentModel;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised when a bound property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Tells the bindings that a property changed.
        /// </summary>
        /// <param name="propertyName">name of the changed property</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
