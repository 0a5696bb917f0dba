using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Coupons of the signed-in customer for the brand's offers, by the customer's email, and the
    /// configured benefits and promos.
    /// </summary>
    public class OffersManager
    {
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private IMobileExApi MobileExApi => AppContainer.Resolve<IMobileExApi>();
        private string Brand => AppContainer.Resolve<IBrandStrings>().OffersBrand;
        private IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();

        /// <summary>
        /// Empty when nobody is signed in. The coupons come before the configured benefits and
        /// promos of the region and language, which are IsExpired outside their dates.
        /// </summary>
        public async Task<IEnumerable<LoyaltyOffer>> GetOffers()
        {
            var user = await UserMgr.GetUser(false);
            if (user == null)
            {
                return Enumerable.Empty<LoyaltyOffer>();
            }

            var region = RegionMgr.GetRegionCode();
            var language = RegionMgr.GetAppLanguage();
            var benefitsAndPromos = ConfigProvider.GetBenefitsAndPromos()
                .Where(o => o.Region == region && o.Language == language)
                .Select(o => new LoyaltyOffer
                {
                    Id = o.Id,
                    Language = o.Language,
                    Position = o.Position,
                    Name = o.Name,
                    CouponImage = o.Image,
                    TypeOfOffer = (LoyaltyOffer.OfferType)Enum.Parse(typeof(LoyaltyOffer.OfferType), o.TypeOfOffer, true),
                    InStore = o.InStore,
                    Online = o.Online,
                    LandingPageText = o.LandingPageText,
                    DeepLink = o.DeepLink,
                    MembershipLevel = o.MembershipLevel,
                    IsExpired = DateTime.Parse(o.StartDate) > DateTime.Today || DateTime.Parse(o.EndDate) < DateTime.Today,
                });
            return (await MobileExApi.GetCoupons(user.Email, Brand, region, language)).Concat(benefitsAndPromos);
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
