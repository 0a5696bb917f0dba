using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Loyalty figures of the signed-in customer, read from the customer profile.
    /// </summary>
    public class LoyaltyManager
    {
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();

        /// <summary>
        /// Null when nobody is signed in or the customer has no loyalty card. With forceRefresh the
        /// profile is read again from the server, for example right after a card was assigned.
        /// </summary>
        public async Task<LoyaltyData> GetLoyaltyData(bool forceRefresh)
        {
            var user = await UserMgr.GetUser(forceRefresh);
            var loyaltyData = user?.LoyaltyData;
            return string.IsNullOrEmpty(loyaltyData?.CardNumber) ? null : loyaltyData;
        }

        /// <summary>
        /// The sum of the award coupons that have not expired yet.
        /// </summary>
        public async Task<decimal> GetRewardsBalance()
        {
            var loyaltyData = await GetLoyaltyData(false);
            return loyaltyData?.AwardAccount?.Coupons?.Where(c => c.ExpirationDate > DateTime.Today).Sum(c => c.Amount) ?? decimal.Zero;
        }
    }
}
