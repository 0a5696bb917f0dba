/*
 * Keeps the list of shopping regions and derives locale settings from the region code and language
 * held in the preferences service. Load fills the list once, from the remote "countries" config
 * object or else from the defaults, and completes RegionsLoadedTask. Every other member reads the
 * stored region code and language afresh on each call. Culture, currency, price format, states and
 * the zip code validator therefore follow whatever SetLocaleInfo last wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public class RegionManager
    {
        /// <summary>
        /// These services are resolved from AppContainer on every access rather than being held in
        /// fields.
        /// </summary>
        private IRemoteConfig RemoteConfig { get => AppContainer.Resolve<IRemoteConfig>(); }
        private DefaultsManager DefaultsMgr { get => AppContainer.Resolve<DefaultsManager>(); }
        private IPreferencesService PrefsService { get => AppContainer.Resolve<IPreferencesService>(); }

        public const string US_ENGLISH = "en-US";
        public const string US = "US";
        public const string CA = "CA";

        public static readonly double FLAG_WIDTH = 83;
        public static readonly double FLAG_HEIGHT = 44;

        public List<Region> Regions { get; private set; } = new List<Region>();

        /// <summary>
        /// Load completes this source, so code awaiting RegionsLoadedTask resumes only after
        /// Regions is filled.
        /// </summary>
        private TaskCompletionSource<bool> _regionsLoadedTaskCompletionSource = new TaskCompletionSource<bool>();
        public Task<bool> RegionsLoadedTask { get => _regionsLoadedTaskCompletionSource.Task; }

        public ZipCodeValidatorBase GetZipCodeValidator()
        {
            string regionCode = this.GetRegionCode();

            // Matching here is case-sensitive, unlike the region lookups below, which ignore case.
            // Any code other than exactly "US" or "CA" gets the base validator.
            if (regionCode.Equals(US))
                return new ZipCodeValidatorUS();
            else if (regionCode.Equals(CA))
                return new ZipCodeValidatorCA();
            else
                return new ZipCodeValidatorBase();
        }

        public void Load()
        {
            // This is static content and load from the cloud only once
            if (this.Regions.Any()) return;

            // The remote config object takes priority, and the bundled defaults are used only when
            // it returns null.
            IEnumerable<Region> regions = this.RemoteConfig.GetConfigObject<IEnumerable<Region>>("countries")
                ?? this.DefaultsMgr.Defaults.Regions;

            this.Regions = regions.ToList();
            this._regionsLoadedTaskCompletionSource.TrySetResult(true);
        }

        public CultureInfo GetCulture() => new CultureInfo(this.GetAppCulture(), false);

        /// <summary>
        /// Returns the states of the current region's first country, or null when no region matches
        /// the stored code.
        /// </summary>
        public IEnumerable<State> GetStates() => this.CurrentRegion?.Countries?.FirstOrDefault()?.States;

        public Region GetRegionFromCode(string regionCode)
            => this.Regions.FirstOrDefault(r => r.Name.Equals(regionCode, StringComparison.InvariantCultureIgnoreCase));

        public Region CurrentRegion
        {
            get
            {
                string currentRegionCode = this.GetRegionCode();
                return this.Regions.FirstOrDefault(r => r.Name.Equals(currentRegionCode, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Only the exact code "CA" gives CAD, so every other code, including unknown ones, falls
        /// back to USD.
        /// </summary>
        public string CurrencyCode => this.GetRegionCode() == CA ? "CAD" : "USD";

        public void SetAppLanguage(string language) => this.PrefsService.SetLanguage(language);

        public string GetAppLanguage() => this.PrefsService.GetLanguage();

        /// <summary>
        /// For example, language "fr" and region "CA" give "fr-CA".
        /// </summary>
        public string GetAppCulture() => $"{this.GetAppLanguage()}-{this.GetRegionCode()}";
 

        public void SetRegionCode(string regionCode) => this.PrefsService.SetRegionCode(regionCode);        

        public string GetRegionCode() => this.PrefsService.GetRegionCode();

        public string GetPriceFormat()
        {
            string languageCode = this.GetAppLanguage();
            string countryCode = this.GetRegionCode();

            // The country is matched by Code against the region code and the language by Id. The
            // result is null as soon as any step finds nothing.
            return this.CurrentRegion
                ?.Countries
                ?.FirstOrDefault(c => c.Code == countryCode)
                ?.Languages
                ?.FirstOrDefault(l => l.Id == languageCode)
                ?.PriceFormat;
        }

        public void SetLocaleInfo(Region region)
        {
            // The first country's first language becomes the region's default language.
            Country country = region.Countries.FirstOrDefault();

            string regionCode = region.Name;
            string language = country.Languages?.FirstOrDefault()?.Id;

            this.SetLocaleInfo(regionCode, language);
        }

        public void SetLocaleInfo(string country, string language)
        {
            this.SetRegionCode(country);
            this.SetAppLanguage(language);
            // Both preferences must be stored first, because GetAppCulture reads them back to
            // build the culture name.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(this.GetAppCulture());
        }
    }
}
