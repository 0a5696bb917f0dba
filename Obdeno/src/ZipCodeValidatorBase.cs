namespace Obdeno
{
    /// <summary>
    /// Zip code check for regions without a known format: any non-blank code is valid. The
    /// region validators override IsValid.
    /// </summary>
    public class ZipCodeValidatorBase
    {
        public virtual bool IsValid(string zipCode) => !string.IsNullOrWhiteSpace(zipCode);
    }
}
