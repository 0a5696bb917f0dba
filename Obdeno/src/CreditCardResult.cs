namespace Obdeno
{
    /// <summary>
    /// What the profile's credit card page returns. A struct, so a page closed with default gives
    /// a null Payment (cancelled).
    /// </summary>
    public struct CreditCardResult
    {
        public Payment Payment { get; set; }
        /// <summary>
        /// The page that produced the result, to reset and wait on again after a failed save.
        /// </summary>
        public IResettablePage<CreditCardResult> ResettablePage { get; set; }
    }
}
