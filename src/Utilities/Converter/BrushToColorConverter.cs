using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace USBRecoveryCreator.Utilities.Converter
{
    /// <summary>
    /// Represents converter for brush to color.
    /// </summary>
    public class BrushToColorConverter : IValueConverter
    {
        /// <summary>
        /// Convert method to convert brush to color.
        /// </summary>
        /// <param name="value">The is reference to the variable.</param>
        /// <param name="targetType">The is reference to object. </param>
        /// <param name="parameter">The is reference to the converter.</param>
        /// <param name="culture">The is reference to the specific culture.</param>
        /// <returns> Color. </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Transparent is returned for null, gradient or any other non-solid brush, because
            // only SolidColorBrush has a single Color.
            Color brushAsColor = Colors.Transparent;
            if (value != null && value is SolidColorBrush)
            {
                brushAsColor = ((SolidColorBrush)value).Color;
            }
            return brushAsColor;
        }

        /// <summary>
        /// Method to convert object to brush.
        /// </summary>
        /// <param name="value">The is reference to the variable.</param>
        /// <param name="targetType">The is reference to object. </param>
        /// <param name="parameter">The is reference to the converter.</param>
        /// <param name="culture">The is reference to the specific culture.</param>
        /// <returns>SolidColorBrush.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is returned for anything that is not a Color. Otherwise each call creates a new
            // brush, so the result is never shared between bindings.
            SolidColorBrush brush = null;
            if (value != null && value is Color)
            {
                brush = new SolidColorBrush((Color)value);
            }
            return brush;
        }
    }
}
