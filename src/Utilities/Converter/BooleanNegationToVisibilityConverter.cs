/*
 * Converts a bool to a Visibility with the meaning inverted: true collapses the element, while
 * false, null or any non-bool value shows it. ConvertBack returns true only for Collapsed, so
 * Hidden maps back to false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace USBRecoveryCreator.Utilities.Converter
{
    public class BooleanNegationToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility && ((Visibility)value == Visibility.Collapsed);
        }


    }
}
