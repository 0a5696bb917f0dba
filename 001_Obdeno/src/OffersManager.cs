using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Coupons of the signed-in customer for the brand's offers, by the customer's email.
    /// </summary>
    public class OffersManager
    {
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private IMobileExApi MobileExApi => AppContainer.Resolve<IMobileExApi>();
        private string Brand => AppContainer.Resolve<IBrandStrings>().OffersBrand;

        /// <summary>
        /// Empty when nobody is signed in.
        /// </summary>
        public async Task<IEnumerable<LoyaltyOffer>> GetOffers()
        {
            var user = await UserMgr.GetUser(false);
            if (user == null)
            {
                return Enumerable.Empty<LoyaltyOffer>();
            }

            return await MobileExApi.GetCoupons(user.Email, Brand, RegionMgr.GetRegionCode(), RegionMgr.GetAppLanguage());
        }

        public async Task<bool> HasSignupCoupons()
        {
            var user = await UserMgr.GetUser(false);
            return user != null && await MobileExApi.HasSignupCoupons(user.Email, Brand);
        }

        /// <summary>
        /// Adds the rapid onboarding (in-store link) coupons to the account.
        /// </summary>
        public async Task InjectROCoupons()
        {
            var user = await UserMgr.GetUser(false);
            if (user != null)
            {
                await MobileExApi.InjectEcomROCoupons(user.Email, Brand);
            }
        }

        public async Task InjectSignupCoupons()
        {
            var user = await UserMgr.GetUser(false);
            if (user != null)
            {
                await MobileExApi.InjectEcomSignupCoupons(user.Email, Brand);
            }
        }
    }
}
