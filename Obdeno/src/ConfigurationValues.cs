/*
 * Serves each app configuration section by reading a JSON value under a fixed remote key. When
 * that yields null, it falls back to the matching collection in DefaultsManager.Defaults and then,
 * in most methods, to an empty collection. Several methods reshape the DTOs on the way out: colors
 * and images become dictionaries keyed by Id, labels become a dictionary keyed by id and language,
 * and menu, challenge and profile entries become view-model objects. The DTO classes below define
 * the shapes the remote values are deserialized into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using static System.FormattableString;

namespace Obdeno
{
    public class FirebaseConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Resolved from the container on each access rather than stored, so every Get method
        /// performs a fresh lookup of both services.
        /// </summary>
        IRemoteConfig RemoteConfig { get => AppContainer.Resolve<IRemoteConfig>(); }
        DefaultsManager DefaultsMgr { get => AppContainer.Resolve<DefaultsManager>(); }

        public IEnumerable<StaticValueDto> GetStaticValues()
        {
            // Three-step fallback: the remote "static_values", then the bundled defaults, then an
            // empty sequence, so this method never returns null.
            return RemoteConfig.GetConfigObject<IEnumerable<StaticValueDto>>("static_values") ?? DefaultsMgr.Defaults.StaticValues ?? Enumerable.Empty<StaticValueDto>();
        }

        public IEnumerable<VariableValueDto> GetVariableValues()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<VariableValueDto>>("variable_values") ?? DefaultsMgr.Defaults.VariableValues ?? Enumerable.Empty<VariableValueDto>();
        }

        public Dictionary<string, Color> GetColors()
        {
            // The remote and default lists are alternatives, not merged. ToDictionary throws
            // ArgumentException if two colors share an Id, and Color.FromHex turns a value such as
            // "#FF0000" into opaque red.
            return (RemoteConfig.GetConfigObject<IEnumerable<ColorDto>>("color_vals") ?? DefaultsMgr.Defaults.Colors)
                ?.ToDictionary(c => c.Id, c => Color.FromHex(c.Color)) ?? new Dictionary<string, Color>();
        }

        public Dictionary<InternationalizationKey, string> GetLabels()
        {
            // Flattens each label into one entry per language: a label with Id "save" and values
            // for "en" and "de" yields the keys ("save","en") and ("save","de"). Every label needs
            // non-null Values for SelectMany, and two entries that produce equal keys make
            // ToDictionary throw.
            return (RemoteConfig.GetConfigObject<IEnumerable<LabelDto>>("strings") ?? DefaultsMgr.Defaults.Labels)?.SelectMany(l => l.Values, (l, lv) => (new InternationalizationKey(l.Id, lv.Language), lv.Value))?.ToDictionary(t => t.Item1, t => t.Value) ?? new Dictionary<InternationalizationKey, string>();
        }

        public IEnumerable<LinkDto> GetLinks()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<LinkDto>>("web_links") ?? DefaultsMgr.Defaults.WebLinks ?? Enumerable.Empty<LinkDto>();
        }

        public IEnumerable<LoyaltyProgramDto> GetLoyaltyProgram()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<LoyaltyProgramDto>>("loyalty_programs") ?? DefaultsMgr.Defaults.LoyaltyProgram  ?? Enumerable.Empty<LoyaltyProgramDto>();
        }

        public IEnumerable<MoreItem> GetMoreItems()
        {
            // The projection is lazy, so the MoreItem objects are rebuilt each time the result is
            // enumerated. Every label is stamped with its item's Id, and an item with null Labels
            // throws only when enumerated.
            return (RemoteConfig.GetConfigObject<IEnumerable<MoreItemDto>>("profile_items") ?? DefaultsMgr.Defaults.ProfileItems)?.Select(mi => new MoreItem
            {
                Id = mi.Id,
                ParentId = mi.ParentId,
                Labels = mi.Labels.Select(l => new LocalizedLabel { Id = mi.Id, Language = l.Language, Text = l.Value }).ToList(),
            }) ?? new List<MoreItem>();
        }

        public IEnumerable<BannerDto> GetBanners()
        {
            // There is no empty fallback here: if both the remote value and the default are null,
            // null is returned. The same holds for sizes, Klarna OSM clients, Apple Pay merchant
            // ids, SmartyStreets ids, blackout dates and feature flags.
            return RemoteConfig.GetConfigObject<IEnumerable<BannerDto>>("shop_tiles") ?? DefaultsMgr.Defaults.Banners;
        }

        public List<LoyaltyMenuItem> GetLoyaltyMenu()
        {
            // Unlike the profile items, this result is materialized into a List. Only the labels
            // are carried over, so each LocalizedLabel is left without an Id.
            return (RemoteConfig.GetConfigObject<IEnumerable<LoyaltyMenuItemDto>>("loyalty_tabs") ?? DefaultsMgr.Defaults.LoyaltyTabs)?.Select(i => new LoyaltyMenuItem
                {
                    Labels = i.Labels.Select(l => new LocalizedLabel {Language = l.Language, Text = l.Value}).ToList(),
                })?.ToList() ?? new List<LoyaltyMenuItem>();
        }

        public IEnumerable<LoyaltyChallengeTile> GetLoyaltyChallengeTiles()
        {
            // The DTO's Image becomes ImageUrl, and the lazy sequence is rebuilt on each
            // enumeration.
            return (RemoteConfig.GetConfigObject<IEnumerable<LoyaltyChallengeDto>>("challenges") ?? DefaultsMgr.Defaults.LoyaltyChallangesTiles)?.Select(c => new LoyaltyChallengeTile()
            {
                Language = c.Language,
                Name = c.Name,
                Link = c.Link,
                ImageUrl = c.Image
            }) ?? Enumerable.Empty<LoyaltyChallengeTile>();
        }

        public IEnumerable<LoyaltyOfferDto> GetBenefitsAndPromos()
        {
            // The null-conditional on Defaults lets this method still yield an empty sequence when
            // Defaults is null, where the other Defaults lookups would throw
            // NullReferenceException.
            return RemoteConfig.GetConfigObject<IEnumerable<LoyaltyOfferDto>>("offers") ?? DefaultsMgr.Defaults?.LoyaltyOffers ?? Enumerable.Empty<LoyaltyOfferDto>();
        }

        public Dictionary<string, string> GetImages()
        {
            // Maps each image Id to its URL; a duplicated Id makes ToDictionary throw.
            return (RemoteConfig.GetConfigObject<IEnumerable<StaticImageDto>>("image_links") ?? DefaultsMgr.Defaults.StaticImages)
                ?.ToDictionary(i => i.Id, i => i.Url) ?? new Dictionary<string, string>();
        }

        public IEnumerable<string> GetSizes()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<string>>("sizes") ?? DefaultsMgr.Defaults.Sizes;
        }

        public IEnumerable<PaymentMethodDto> GetPaymentMethods()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<PaymentMethodDto>>("payment_method") ?? DefaultsMgr.Defaults.PaymentMethods ?? Enumerable.Empty<PaymentMethodDto>();
        }

        public IEnumerable<ShippingMethodDto> GetShippingMethods()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<ShippingMethodDto>>("shipping_methods") ?? DefaultsMgr.Defaults.ShippingMethods ?? Enumerable.Empty<ShippingMethodDto>();
        }

        public IEnumerable<string> GetGiftCardProducts()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<string>>("gift_card_products") ?? DefaultsMgr.Defaults.GiftCardProducts ?? Enumerable.Empty<string>();
        }

        public IEnumerable<CardTypeDto> GetCreditCardTypes()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<CardTypeDto>>("credit_card_types") ?? DefaultsMgr.Defaults.CreditCardTypes ?? Enumerable.Empty<CardTypeDto>();
        }

        public KlarnaLimitsDto GetKlarnaLimits()
        {
            // Falls back to fixed limits of Amount 1000 and ItemCount 10 instead of consulting
            // DefaultsManager.
            return RemoteConfig.GetConfigObject<KlarnaLimitsDto>("klarna_limits") ?? new KlarnaLimitsDto
            {
                Amount = 1000,
                ItemCount = 10,
            };
        }

        public IEnumerable<KlarnaOSMClientDto> GetKlarnaOSMClient()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<KlarnaOSMClientDto>>("klarna_osm_client") ?? DefaultsMgr.Defaults.KlarnaOSMClient;
        }

        public IEnumerable<MerchantIdDto> GetApplePayMerchantIds()
        {
		return RemoteConfig.GetConfigObject<IEnumerable<MerchantIdDto>>("apple_pay_merchant_ids") ?? DefaultsMgr.Defaults.ApplePayMerchantIds;
        }
	
        public IEnumerable<SmartyStreetsAuthIdDto> GetSmartyStreetsAuthIds()
        {
		return RemoteConfig.GetConfigObject<IEnumerable<SmartyStreetsAuthIdDto>>("smarty_streets_auth_ids") ?? DefaultsMgr.Defaults.SmartyStreetsAuthIds;
        }
		
        public BlackoutDatesDto GetBlackoutDates()
        {
            return RemoteConfig.GetConfigObject<BlackoutDatesDto>("blackout_dates") ?? DefaultsMgr.Defaults.BlackoutDates;
        }

        public IEnumerable<FeatureFlagDto> GetFeatureFlags()
        {
            return RemoteConfig.GetConfigObject<IEnumerable<FeatureFlagDto>>("feature_flags") ?? DefaultsMgr.Defaults.FeatureFlags;
        }
    }

    /// <summary>
    /// One language-specific string, shared by labels, links, tiers, benefits and profile items.
    /// </summary>
    public class LabelValueDto
    {
        public string Language { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Remote "strings" entry: one Id with its translations, which GetLabels flattens.
    /// </summary>
    public class LabelDto
    {
        public string Id { get; set; }
        public IEnumerable<LabelValueDto> Values { get; set; }
    }

    public class LinkDto
    {
        public string Id { get; set; }
        public string Region { get; set; }
        public IEnumerable<LabelValueDto> Values { get; set; }
    }

    /// <summary>
    /// Loyalty configuration for one region, holding its tiers and benefits.
    /// </summary>
    public class LoyaltyProgramDto
    {
        public string Region { get; set; }
        public IEnumerable<LoyaltyTierDto> Tiers { get; set; }
        public IEnumerable<LoyaltyBenefitDto> Benefits { get; set; }
    }

    /// <summary>
    /// Amount and Reward are kept as strings; LoyaltyLevel is the only numeric field.
    /// </summary>
    public class LoyaltyTierDto
    {
        public string Id { get; set; }
        public string Amount { get; set; }
        public string Reward { get; set; }
        public int LoyaltyLevel { get; set; }
        public IEnumerable<LabelValueDto> Labels { get; set; }
    }

    /// <summary>
    /// Tier is a plain string; no link to LoyaltyTierDto is enforced here.
    /// </summary>
    public class LoyaltyBenefitDto
    {
        public string Id { get; set; }
        public string Tier { get; set; }
        public IEnumerable<LabelValueDto> Labels { get; set; }
    }

    public class MoreItemDto
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public IEnumerable<LabelValueDto> Labels { get; set; }
    }

    public class ImageValueDto
    {
        public string Language { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Entry read from "shop_tiles". Region, Language and IsStaging travel with each entry, and
    /// this provider does no filtering on them.
    /// </summary>
    public class BannerDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }
        public string Promotion { get; set; }
        public int Position { get; set; }
        public string Tile { get; set; }
        public string Region { get; set; }
        public string Language { get; set; }
        public bool IsStaging { get; set; }
        public string AltText { get; set; }
    }

    public class LoyaltyMenuItemDto
    {
        public IEnumerable<LabelValueDto> Labels { get; set; }
    }

    public class LoyaltyChallengeDto
    {
        public string Language { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public string Image { get; set; }
    }

    /// <summary>
    /// StartDate and EndDate stay strings; any date parsing happens outside this provider.
    /// </summary>
    public class LoyaltyOfferDto
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public string Region { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string TypeOfOffer { get; set; }
        public bool InStore { get; set; }
        public bool Online { get; set; }
        public string LandingPageText { get; set; }
        public string DeepLink { get; set; }
        public int MembershipLevel { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class StaticImageDto
    {
        public string Id { get; set; }
        public string Url { get; set; }
    }

    public class StaticValueDto
    {
        public string Id { get; set; }
        public bool Stage { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Region tags each value, and the provider returns the entries for all regions together.
    /// </summary>
    public class VariableValueDto
    {
        public string Id { get; set; }
        public string Region { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Color must be a string that Color.FromHex accepts, since GetColors converts it eagerly.
    /// </summary>
    public class ColorDto
    {
        public string Id { get; set; }
        public string Color { get; set; }
    }

    public class PaymentMethodDto
    {
        public string Value { get; set; }
        public string Region { get; set; }
        public bool IsStaging { get; set; }
    }

    public class ShippingMethodDto
    {
        public string Value { get; set; }
        public string Region { get; set; }
        public bool IsStaging { get; set; }
    }

    /// <summary>
    /// Each entry lists the card types for one Region and staging flag.
    /// </summary>
    public class CardTypeDto
    {
        public bool IsStaging { get; set; }
        public string Region { get; set; }
        public IEnumerable<string> CardTypes { get; set; }
    }

    /// <summary>
    /// GetKlarnaLimits supplies 1000 and 10 when the remote value is absent.
    /// </summary>
    public class KlarnaLimitsDto
    {
        public decimal Amount { get; set; }
        public int ItemCount { get; set; }
    }

    public class KlarnaOSMClientDto
    {
        public string ClientId { get; set; }
        public string PlacementKey { get; set; }
        public string Region { get; set; }
        public string Environment { get; set; }
        public string Country { get; set; }
        public bool IsStaging { get; set; }
    }

public class MerchantIdDto
{
    public string MerchantId { get; set; }
    public bool IsStaging { get; set; }
    public string Region { get; set; }
}

public class SmartyStreetsAuthIdDto
{
    public string AuthId { get; set; }
    public string AuthToken { get; set; }
    public string LicenseName { get; set; }
    public string Region { get; set; }
}
	
    /// <summary>
    /// Both dates are kept as strings, exactly as configured.
    /// </summary>
    public class BlackoutDatesDto
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
