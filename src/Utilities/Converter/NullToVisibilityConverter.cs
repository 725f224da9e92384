/*
 * Shows an element only while its bound value is null: null gives Visible, and anything else,
 * including an empty string or zero, gives Collapsed. ConvertBack always throws
 * NotSupportedException, so the converter suits only bindings that never write back to their
 * source.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace USBRecoveryCreator.Utilities.Converter
{
    public class NullToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value == null) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
