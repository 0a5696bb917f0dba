namespace Obdeno
{
    /// <summary>
    /// Outcome of an address check; UseAnyways is the shopper's choice to keep an address that
    /// failed it.
    /// </summary>
    public class AddressVerificationResult
    {
        public bool IsValid { get; set; }
        public bool UseAnyways { get; set; }
        public string MatchCode { get; set; }
        public bool IsPOBox { get; set; }
    }
}
