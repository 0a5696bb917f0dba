using System.Text.RegularExpressions;

namespace Obdeno
{
    /// <summary>
    /// An address is valid with one "@", no spaces and a dot in the domain, e.g. "a@b.co".
    /// </summary>
    public static class EmailValidator
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValid(string email) => email != null && EmailRegex.IsMatch(email);
    }
}
