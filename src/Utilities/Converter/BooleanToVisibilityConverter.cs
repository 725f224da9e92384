using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace USBRecoveryCreator.Utilities.Converter
{
    /// <summary>
    /// Represents converter for boolean values to Visibility.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert method to convert bool to visibility.
        /// </summary>
        /// <param name="value">The is reference to the variable.</param>
        /// <param name="targetType">The is reference to object. </param>
        /// <param name="parameter">The is reference to the converter.</param>
        /// <param name="culture">The is reference to the specific culture.</param>
        /// <returns> Visibility Enumeration. </returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Null becomes false, so a null binding yields Collapsed. Non-bool values also end as
            // Collapsed at the return below.
            if (value == null)
            {
                value = false;
            }
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Method to convert object to boolean.
        /// </summary>
        /// <param name="value">The is reference to the variable.</param>
        /// <param name="targetType">The is reference to object. </param>
        /// <param name="parameter">The is reference to the converter.</param>
        /// <param name="culture">The is reference to the specific culture.</param>
        /// <returns>bool true.</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible gives true. Both Hidden and Collapsed give false.
            return value is Visibility && ((Visibility)value == Visibility.Visible);
        }
    }
}
