/*
 * Synchronous read access to app configuration, covering values, colors, labels, links, loyalty
 * content, banners, checkout options such as payment, shipping, card types and Klarna limits,
 * service IDs, blackout dates and feature flags. No getter returns a task, so callers read
 * settings without awaiting.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Obdeno
{
    public interface IConfigurationProvider
    {
        IEnumerable<StaticValueDto> GetStaticValues();
        IEnumerable<VariableValueDto> GetVariableValues();
        /// <summary>
        /// Colors come as Xamarin.Forms Color values keyed by string.
        /// </summary>
        Dictionary<string, Color> GetColors();
        Dictionary<InternationalizationKey, string> GetLabels();
        IEnumerable<LinkDto> GetLinks();
        IEnumerable<LoyaltyProgramDto> GetLoyaltyProgram();
        IEnumerable<MoreItem> GetMoreItems();
        IEnumerable<BannerDto> GetBanners();
        /// <summary>
        /// Returns a List rather than an IEnumerable like most getters here, so callers can index
        /// or change it.
        /// </summary>
        List<LoyaltyMenuItem> GetLoyaltyMenu();
        IEnumerable<LoyaltyChallengeTile> GetLoyaltyChallengeTiles();
        IEnumerable<LoyaltyOfferDto> GetBenefitsAndPromos();
        Dictionary<string, string> GetImages();
        IEnumerable<string> GetSizes();
        IEnumerable<PaymentMethodDto> GetPaymentMethods();
        IEnumerable<ShippingMethodDto> GetShippingMethods();
        IEnumerable<string> GetGiftCardProducts();
        IEnumerable<CardTypeDto> GetCreditCardTypes();
        /// <summary>
        /// Returns a single object rather than a sequence, as GetBlackoutDates does.
        /// </summary>
        KlarnaLimitsDto GetKlarnaLimits();
        IEnumerable<KlarnaOSMClientDto> GetKlarnaOSMClient();
        IEnumerable<MerchantIdDto> GetApplePayMerchantIds();
        IEnumerable<SmartyStreetsAuthIdDto> GetSmartyStreetsAuthIds();
        BlackoutDatesDto GetBlackoutDates();
        IEnumerable<FeatureFlagDto> GetFeatureFlags();
    }
}
