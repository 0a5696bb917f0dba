using System.Text.RegularExpressions;

namespace Obdeno
{
    /// <summary>
    /// Canadian postal code: letter digit letter, optional space or "-", digit letter digit, in
    /// either case ("K1A 0B1", "k1a0b1").
    /// </summary>
    public class ZipCodeValidatorCA : ZipCodeValidatorBase
    {
        private static readonly Regex PostalCodeRegex = new Regex(@"^[A-Za-z]\d[A-Za-z][ -]?\d[A-Za-z]\d$");

        public override bool IsValid(string zipCode) => zipCode != null && PostalCodeRegex.IsMatch(zipCode);
    }
}
