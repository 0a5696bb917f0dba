using System.Text.RegularExpressions;

namespace Obdeno
{
    /// <summary>
    /// A North American number of 10 digits, grouped 3-3-4 with optional "-", "." or space
    /// separators and optional parentheses around the area code, e.g. "555-123-4567",
    /// "(555) 123 4567", "5551234567".
    /// </summary>
    public static class PhoneNumberValidator
    {
        private static readonly Regex PhoneRegex = new Regex(@"^\(?\d{3}\)?[-. ]?\d{3}[-. ]?\d{4}$");

        public static bool IsValid(string phone) => phone != null && PhoneRegex.IsMatch(phone);
    }
}
