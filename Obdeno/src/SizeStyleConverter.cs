using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Chooses the label style for a size's text: sizes longer than three characters ("32x30")
    /// get the smaller SmallMediumText style, shorter ones LabelMedium (both application
    /// resources).
    /// </summary>
    public class SizeStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = (value?.ToString()?.Length ?? 0) > 3 ? "SmallMediumText" : "LabelMedium";
            return Application.Current.Resources[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
