using System.Text.RegularExpressions;

namespace Obdeno
{
    /// <summary>
    /// US ZIP code: 5 digits, optionally followed by "-" and 4 digits ("10001", "10001-1234").
    /// </summary>
    public class ZipCodeValidatorUS : ZipCodeValidatorBase
    {
        private static readonly Regex ZipRegex = new Regex(@"^\d{5}(-\d{4})?$");

        public override bool IsValid(string zipCode) => zipCode != null && ZipRegex.IsMatch(zipCode);
    }
}
