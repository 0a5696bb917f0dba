using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Formats a ten-digit phone number in groups of 3, 3 and 4 digits; anything else is returned
    /// as it is.
    /// </summary>
    public static class PhoneNumberFormatBehavior
    {
        /// <summary>
        /// For example ("(555) 123 4567", "-") gives "555-123-4567".
        /// </summary>
        public static string Format(string phone, string separator)
        {
            var digits = new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length != 10)
                return phone;

            return digits.Substring(0, 3) + separator + digits.Substring(3, 3) + separator + digits.Substring(6);
        }
    }
}
