using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// The loyalty programme of the region: its tiers, lowest first, and the benefits of each tier.
    /// </summary>
    public class LoyaltyProgram
    {
        public IEnumerable<LoyaltyTier> LoyaltyTiers { get; set; }
        public IEnumerable<LoyaltyPerk> Benefits { get; set; }
    }
}
