namespace Obdeno
{
    /// <summary>
    /// A loyalty tier: Amount is the yearly spend that reaches it, Reward what it earns.
    /// </summary>
    public class LoyaltyTier
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public decimal Reward { get; set; }
    }
}
