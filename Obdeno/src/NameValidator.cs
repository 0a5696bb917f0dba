using System.Text.RegularExpressions;

namespace Obdeno
{
    /// <summary>
    /// A name is letters (any script), with spaces, apostrophes, hyphens and periods between them,
    /// e.g. "Anne-Marie", "O'Neil", "St. John".
    /// </summary>
    public static class NameValidator
    {
        private static readonly Regex NameRegex = new Regex(@"^\p{L}[\p{L} '.-]*$");

        public static bool IsValid(string name) => name != null && NameRegex.IsMatch(name);
    }
}
