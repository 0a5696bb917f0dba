/*
 * Holds the bundled configuration defaults as one object with a member per section. Every section
 * except BlackoutDates is a collection of entries, and Sizes and GiftCardProducts hold bare
 * strings rather than DTOs.
 */
using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Bundled configuration defaults (ConfigDefaultsFactory.json); JSON keys are the member names.
    /// </summary>
    public class DefaultConfigDto
    {
        public IEnumerable<Region> Regions { get; set; }
        public IEnumerable<StaticValueDto> StaticValues { get; set; }
        public IEnumerable<VariableValueDto> VariableValues { get; set; }
        public IEnumerable<ColorDto> Colors { get; set; }
        public IEnumerable<LabelDto> Labels { get; set; }
        public IEnumerable<LinkDto> WebLinks { get; set; }
        public IEnumerable<LoyaltyProgramDto> LoyaltyProgram { get; set; }
        public IEnumerable<MoreItemDto> ProfileItems { get; set; }
        public IEnumerable<BannerDto> Banners { get; set; }
        public IEnumerable<LoyaltyMenuItemDto> LoyaltyTabs { get; set; }
        /// <summary>
        /// Member names are matched to the JSON keys, so renaming this or any other member needs
        /// the same change in the bundled JSON.
        /// </summary>
        public IEnumerable<LoyaltyChallengeDto> LoyaltyChallangesTiles { get; set; }
        public IEnumerable<LoyaltyOfferDto> LoyaltyOffers { get; set; }
        public IEnumerable<StaticImageDto> StaticImages { get; set; }
        public IEnumerable<string> Sizes { get; set; }
        public IEnumerable<PaymentMethodDto> PaymentMethods { get; set; }
        public IEnumerable<ShippingMethodDto> ShippingMethods { get; set; }
        public IEnumerable<string> GiftCardProducts { get; set; }
        public IEnumerable<CardTypeDto> CreditCardTypes { get; set; }
        public IEnumerable<KlarnaOSMClientDto> KlarnaOSMClient { get; set; }
        public IEnumerable<MerchantIdDto> ApplePayMerchantIds { get; set; }
        public IEnumerable<SmartyStreetsAuthIdDto> SmartyStreetsAuthIds { get; set; }
        /// <summary>
        /// BlackoutDates is the only section read as a single object, so its JSON value is an
        /// object, not an array.
        /// </summary>
        public BlackoutDatesDto BlackoutDates { get; set; }
        /// <summary>
        /// This is a List rather than IEnumerable, so code holding the object can add or remove
        /// flags in place. Its entries are the FeatureFlagDto type that FeatureFlagManager matches
        /// by Id, Region and IsStaging.
        /// </summary>
        public List<FeatureFlagDto> FeatureFlags { get; set; }
    }
}
