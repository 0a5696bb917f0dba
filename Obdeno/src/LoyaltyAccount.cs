using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// The customer's loyalty level and point balances.
    /// </summary>
    public class LoyaltyAccount
    {
        public int LoyaltyLevel { get; set; }
        public IEnumerable<PointsBalance> PointsBalances { get; set; }
    }
}
