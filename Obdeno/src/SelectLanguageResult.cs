namespace Obdeno
{
    /// <summary>
    /// The language chosen on a language page, or IsBack when the shopper went back to the region.
    /// </summary>
    public class SelectLanguageResult
    {
        public Language Language { get; set; }
        public bool IsBack { get; set; }
    }
}
