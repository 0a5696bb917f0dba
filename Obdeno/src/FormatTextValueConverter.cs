/*
 * Turns any bound value into text through ToString, then applies the flags set in Formatting,
 * trimming before upper-casing. Only the one-way conversion is supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Shows a value's text with the Formatting applied: trimmed and/or upper-cased. Null stays
    /// null.
    /// </summary>
    public class FormatTextValueConverter : IValueConverter
    {
        /// <summary>
        /// The flags combine: Trim with UpperCase turns "  ab " into "AB". With neither flag set,
        /// the text passes through unchanged.
        /// </summary>
        public TextFormatting Formatting { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            if (text == null)
                return null;

            if (Formatting.HasFlag(TextFormatting.Trim))
                text = text.Trim();
            // Upper-casing follows the binding's culture, so culture-specific casing rules apply.
            if (Formatting.HasFlag(TextFormatting.UpperCase))
                text = text.ToUpper(culture);

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
