/*
 * Coupon and sign-up calls keyed by email and brand: read coupons for a country and language,
 * inject ecom RO, sign-up or store coupons, check for sign-up coupons, and record a rapid
 * onboarding sign-up.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IMobileExApi
    {
        Task<IEnumerable<LoyaltyOffer>> GetCoupons(string email, string brand, string country, string language);
        Task InjectEcomROCoupons(string email, string brand);
        Task InjectEcomSignupCoupons(string email, string brand);
        Task InjectStoreCoupons(string email, string brand, string region);
        Task<bool> HasSignupCoupons(string email, string brand);
        Task<bool> AddRapidOnboardingSignUp(User user, RapidOnboardingSignUp signUp);
    }
}
