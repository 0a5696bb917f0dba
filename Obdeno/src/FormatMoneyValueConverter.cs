using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Shows an amount in the price format of the current region and language (MoneyHelper).
    /// Null stays null.
    /// </summary>
    public class FormatMoneyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : MoneyHelper.FormatWithCurrency(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
