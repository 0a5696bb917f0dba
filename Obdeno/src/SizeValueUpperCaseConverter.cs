using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Shows a size's text in upper case ("xl" becomes "XL"). Null stays null.
    /// </summary>
    public class SizeValueUpperCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString()?.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
