/*
 * Manages loyalty coupons through a separate API: fetching and filtering a customer's offers,
 * checking whether a signup coupon is already present, injecting coupons and posting rapid
 * onboarding sign-ups. All requests go through ExecuteMobileExRequest with the inherited auth
 * headers and response handler. Failures inside the requests are logged and turned into an empty
 * list, false or nothing, so callers see a quiet default rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdeno
{
    public class MobileExApi : OcapiApiBase, IMobileExApi
    {
        public async Task<IEnumerable<LoyaltyOffer>> GetCoupons(string email, string brand, string country, string language)
        {
            try
            {
                // Wall-clock timing around the request feeds only the log line below.
                var watch = DateTime.Now;
                var resource = $"v2/coupons?email={Uri.EscapeDataString(email)}&brand={brand}";
                var dtoList = await ExecuteMobileExRequest<IEnumerable<OfferDto>>(resource);
                var elapsed = DateTime.Now - watch;
                Logging.Log($"GetCoupons time: {elapsed}");

                if (dtoList != null)
                {
                    // ToList runs the filter and projection inside the try, so an exception from
                    // them is logged and becomes an empty result. Offers with neither code are
                    // Benefits, and any ecom code marks the offer Online.
                    return dtoList.Where(o => IsValidOffer(o, brand, country)).Select(o => new LoyaltyOffer
                    {
                        TypeOfOffer = string.IsNullOrEmpty(o.PosCode) && string.IsNullOrEmpty(o.EcomCode) ? LoyaltyOffer.OfferType.Benefit : LoyaltyOffer.OfferType.Coupon,
                        EcomCode = o.EcomCode,
                        PosCode = o.PosCode,
                        DeepLink = o.Cta,
                        CouponImage = GetCouponImage(o, language),
                        Online = !string.IsNullOrEmpty(o.EcomCode),
                        IsExpired = o.StartDate > DateTime.Today || o.EndDate < DateTime.Today,
                        Description = "15% Off Online Orders"
                    }).ToList();
                }

                return Enumerable.Empty<LoyaltyOffer>();
            }
            catch (Exception ex)
            {
                Logging.LogError("Error getting coupons: ", ex);

                return Enumerable.Empty<LoyaltyOffer>();
            }
        }

        public async Task<bool> HasSignupCoupons(string email, string brand)
        {
            try
            {
                // Takes the first signup coupon's ecom code, then returns true only if the regular
                // coupon list already holds that code; no signup code means false.
                var resource = $"v2/signup_ecom_coupons?email={Uri.EscapeDataString(email)}&brand={brand}";
                var dtoList = await ExecuteMobileExRequest<IEnumerable<OfferDto>>(resource);
                var code = dtoList.FirstOrDefault()?.EcomCode;

                if (code == null) return false;

                resource = $"v2/coupons?email={Uri.EscapeDataString(email)}&brand={brand}";
                dtoList = await ExecuteMobileExRequest<IEnumerable<OfferDto>>(resource);

                return dtoList.Any(c => c.EcomCode == code);
            }
            catch (Exception ex)
            {
                Logging.LogError("Error in HasSignupCoupons", ex);
                return false;
            }
        }

        /// <summary>
        /// The three inject methods differ only in endpoint and, for store coupons, a region
        /// parameter. Failures are logged in InjectCoupon and never reported to the caller.
        /// </summary>
        public async Task InjectEcomROCoupons(string email, string brand)
        {
            var resource = $"v2/InjectEcomCoupon?email={Uri.EscapeDataString(email)}&brand={brand}";
            await InjectCoupon(resource);
        }

        public async Task InjectEcomSignupCoupons(string email, string brand)
        {
            var resource = $"v2/InjectEcomSignupCoupon?email={Uri.EscapeDataString(email)}&brand={brand}";
            await InjectCoupon(resource);
        }

        public async Task InjectStoreCoupons(string email, string brand, string region)
        {
            var resource = $"v2/InjectStoreCoupon?email={Uri.EscapeDataString(email)}&brand={brand}&region={region}";
            await InjectCoupon(resource);
        }

        public async Task<bool> AddRapidOnboardingSignUp(User user, RapidOnboardingSignUp signUp)
        {
            var resource = "v2/rapid_onboarding";
            // The body is built before the try, so a null user or signUp throws to the caller
            // instead of returning false.
            var body = new Dictionary<string, object> {
                { "_id", user.CustomerId },
                { "User", user.Email },
                { "Card", signUp.Card },
                { "Store", signUp.Store },
                { "SignUpDate", signUp.SignUpDate },
                { "IsExisting", signUp.IsExisting }
            };

            try
            {
                // The deserialized reply is discarded; only whether the call threw decides the
                // result.
                await ExecuteMobileExRequest<RapidOnboardingSignUp>(resource, HttpMethod.Post, body);
            }
            catch (Exception ex)
            {
                Logging.LogError("Unable to execute RO Sign Up request", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Brand must match ignoring case, an empty offer country matches any country, and today
        /// must lie within StartDate and EndDate inclusive, so an offer ending today at midnight
        /// still passes. A null Brand throws, which in GetCoupons empties the whole result.
        /// </summary>
        private bool IsValidOffer(OfferDto offer, string brand, string country)
        {
            if (offer.Brand.Equals(brand, StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(offer.Country) || offer.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (DateTime.Today >= offer.StartDate)
                    {
                        return DateTime.Today <= offer.EndDate;
                    }
                }
            }

            return false;
        }

        private async Task InjectCoupon(string resource)
        {
            try
            {
                await ExecuteMobileExRequest<OfferDto>(resource);
            }
            catch (Exception ex)
            {
                Logging.LogError("Error injecting coupons: ", ex);
            }
        }

        /// <summary>
        /// The parameter order here is method before body, unlike MobileApi's ExecuteApiRequest. No
        /// subscription key is added, and the reply is deserialized directly as T.
        /// </summary>
        private async Task<T> ExecuteMobileExRequest<T>(string resource, HttpMethod method = null, object body = null) where T : class
        {
            var lgapiUrl = StaticConfigurationManager.LgapiUrl;
            var headers = await GetAuthHeaders();

            return await HttpHelper.ExecuteRequest<T>(lgapiUrl, resource, method, body, headers, ResponseHandler);
        }

        private string GetCouponImage(OfferDto dto, string language)
        {
            // Only fr, in any case, selects the French image; the fixed image-host prefix is then
            // swapped for the configured base URL, ignoring case.
            var image = language.Equals("fr", StringComparison.InvariantCultureIgnoreCase) ? dto.ImageFr : dto.ImageEn;
            var baseUrl = StaticConfigurationManager.ImageBaseUrl;

            return image.ReplaceWith("https://res.cloudinary.com/example-img/image/", baseUrl, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
