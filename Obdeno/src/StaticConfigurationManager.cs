using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Reads the configuration (remote values over the bundled defaults) once per Initialize and
    /// answers by id for the current region, language and stage. Initialize must run again after
    /// every fetch of remote config.
    /// </summary>
    public static class StaticConfigurationManager
    {
        private const string LGAPI_URL_ID = "lgapi_base_url";
        private const string IMAGE_BASE_URL_ID = "image_base_url";
        private const string TILE_PLACEHOLDER_IMAGE_ID = "tile_placeholder_image";
        private const string HERO_PLACEHOLDER_IMAGE_ID = "hero_placeholder_image";
        private const string ANDROID_MIN_VERSION_ID = "android_min_version";
        private const string IOS_MIN_VERSION_ID = "ios_min_version";

        private static IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private static IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private static List<StaticValueDto> _staticValues = new List<StaticValueDto>();
        private static List<VariableValueDto> _variableValues = new List<VariableValueDto>();
        private static List<LinkDto> _links = new List<LinkDto>();
        private static Dictionary<string, string> _images = new Dictionary<string, string>();
        private static List<string> _sizes = new List<string>();
        private static List<ShippingMethodDto> _shippingMethods = new List<ShippingMethodDto>();
        private static List<SmartyStreetsAuthIdDto> _smartyStreetsAuthIds = new List<SmartyStreetsAuthIdDto>();
        private static List<LoyaltyProgramDto> _loyaltyPrograms = new List<LoyaltyProgramDto>();
        private static List<LoyaltyMenuItem> _loyaltyMenuItems = new List<LoyaltyMenuItem>();

        public static string LgapiUrl => GetStaticValue(LGAPI_URL_ID);

        public static string ImageBaseUrl => GetStaticValue(IMAGE_BASE_URL_ID);

        public static string TilePlaceholderImage => GetStaticImageUrl(TILE_PLACEHOLDER_IMAGE_ID);

        public static string HeroPlaceholderImage => GetStaticImageUrl(HERO_PLACEHOLDER_IMAGE_ID);

        public static void Initialize()
        {
            var config = ConfigProvider;
            _staticValues = config.GetStaticValues().ToList();
            _variableValues = config.GetVariableValues().ToList();
            _links = config.GetLinks().ToList();
            _images = config.GetImages();
            _sizes = config.GetSizes()?.ToList() ?? new List<string>();
            _shippingMethods = config.GetShippingMethods().ToList();
            _smartyStreetsAuthIds = config.GetSmartyStreetsAuthIds()?.ToList() ?? new List<SmartyStreetsAuthIdDto>();
            _loyaltyPrograms = config.GetLoyaltyProgram().ToList();
            // Deep links name loyalty tabs by their English label, whatever the app language.
            _loyaltyMenuItems = config.GetLoyaltyMenu();
            _loyaltyMenuItems.ForEach(i => i.Label = i.Labels.FirstOrDefault(l => l.Language == "en")?.Text);
            FeatureFlagManager.Initialize();
        }

        /// <summary>
        /// The entry for the current stage wins; otherwise any entry with the id. Null when the id
        /// has no entry.
        /// </summary>
        public static string GetStaticValue(string key)
        {
            bool isStaging = PrefsService.GetStaging();
            return _staticValues.Where(v => v.Id == key).OrderByDescending(v => v.Stage == isStaging).FirstOrDefault()?.Value;
        }

        public static string GetVariableValue(string key)
        {
            string region = RegionMgr.GetRegionCode();
            return _variableValues.FirstOrDefault(v => v.Id == key && IsRegion(v.Region, region))?.Value;
        }

        public static string GetStaticImageUrl(string id)
        {
            return _images.TryGetValue(id, out string url) ? url : null;
        }

        /// <summary>
        /// The link for the current region in the app language.
        /// </summary>
        public static string GetLink(string id)
        {
            string region = RegionMgr.GetRegionCode();
            string language = RegionMgr.GetAppLanguage();
            return _links.FirstOrDefault(l => l.Id == id && IsRegion(l.Region, region))
                ?.Values.FirstOrDefault(v => v.Language == language)?.Value;
        }

        public static List<string> GetSizes() => _sizes;

        /// <summary>
        /// Methods of the current region; staging-only methods count only on staging.
        /// </summary>
        public static IEnumerable<string> GetAllowedShippingMethods()
        {
            string region = RegionMgr.GetRegionCode();
            bool isStaging = PrefsService.GetStaging();
            return _shippingMethods.Where(m => IsRegion(m.Region, region) && (!m.IsStaging || isStaging)).Select(m => m.Value);
        }

        public static SmartyStreetsAuthIdDto GetSmartyStreetAuth()
        {
            string region = RegionMgr.GetRegionCode();
            return _smartyStreetsAuthIds.FirstOrDefault(a => IsRegion(a.Region, region));
        }

        public static IEnumerable<LoyaltyMenuItem> GetLoyaltyMenuItems() => _loyaltyMenuItems;

        /// <summary>
        /// The current region's tiers and benefits, named in the app language; a benefit's
        /// LevelId is the first tier that has it.
        /// </summary>
        public static LoyaltyProgram GetLoyaltyProgram()
        {
            string region = RegionMgr.GetRegionCode();
            string language = RegionMgr.GetAppLanguage();
            var program = _loyaltyPrograms.FirstOrDefault(p => IsRegion(p.Region, region));

            return new LoyaltyProgram
            {
                LoyaltyTiers = (program?.Tiers ?? Enumerable.Empty<LoyaltyTierDto>()).OrderBy(t => t.LoyaltyLevel).Select(t => new LoyaltyTier
                {
                    Id = t.Id,
                    Name = t.Labels.FirstOrDefault(l => l.Language == language)?.Value,
                    Amount = decimal.Parse(t.Amount, CultureInfo.InvariantCulture),
                    Reward = decimal.Parse(t.Reward, CultureInfo.InvariantCulture),
                }).ToList(),
                Benefits = (program?.Benefits ?? Enumerable.Empty<LoyaltyBenefitDto>()).Select(b => new LoyaltyPerk
                {
                    Id = b.Id,
                    Name = b.Labels.FirstOrDefault(l => l.Language == language)?.Value,
                    LevelId = b.Tier,
                    Labels = b.Labels.Select(l => new LocalizedLabel { Id = b.Id, Language = l.Language, Text = l.Value }).ToList(),
                }).ToList(),
            };
        }

        /// <summary>
        /// True when the installed version is below the platform's configured minimum; no minimum
        /// or an unreadable version never forces an update.
        /// </summary>
        public static bool MustForceAppUpdate()
        {
            string minimum = GetStaticValue(Device.RuntimePlatform == Device.iOS ? IOS_MIN_VERSION_ID : ANDROID_MIN_VERSION_ID);
            return Version.TryParse(minimum, out Version minimumVersion)
                && Version.TryParse(Platform.GetAppVersion(), out Version appVersion)
                && appVersion < minimumVersion;
        }

        private static bool IsRegion(string entryRegion, string region)
            => string.Equals(entryRegion, region, StringComparison.InvariantCultureIgnoreCase);
    }
}
