/*
 * Supplies localized labels from remote configuration, keyed by label key and app language, and
 * falls back to the key itself when no label is found. Labels load lazily on the first lookup and
 * are dropped when configuration is refetched, so the next lookup reloads them. A language change
 * resets the default thread culture and notifies bindings that read through the indexer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obdeno
{
    public class LocalizationServiceConfig : ViewModelBase, ILocalizationService
    {
        /// <summary>
        /// Null until the first lookup, after a failed load, or after a config refetch.
        /// </summary>
        Dictionary<InternationalizationKey, string> _labels;

        #region SERVICES-LAZY

        IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();
        RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        #endregion SERVICES

        public LocalizationServiceConfig()
        {
            SetLanguage();
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(
                Xamarin.Forms.Application.Current,
                Messages.LANGUAGE_CHANGED,
                OnLanguageChanged);
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(
                Xamarin.Forms.Application.Current,
                Messages.CONFIG_FETCHED,
                OnConfigFetched);
        }

        public string this[string key]
        {
            get
            {
                var value = GetLabel(key);
                // An empty or missing label returns the key, so an unknown key such as
                // "checkout_title" displays as written.
                return string.IsNullOrEmpty(value) ? key : value;
            }
        }

        public string GetText(string key)
            => this[key];

        string GetLabel(string key)
        {
            // A failed load leaves the cache null, so each later lookup retries it.
            if (_labels == null)
                try { _labels = ConfigProvider.GetLabels(); }
                catch (Exception ex)
                {
                    Logging.LogError("Error getting labels from remote config", ex);
                }

            string value = string.Empty;
            if (_labels == null)
                return value;

            var language = RegionMgr.GetAppLanguage();
            // The same key under a different language is a separate entry, so a missing
            // translation yields empty rather than another language's text.
            return _labels.TryGetValue(new InternationalizationKey(key, language), out value)
                   ? (value ?? string.Empty)
                   : string.Empty;
        }

        void SetLanguage()
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(RegionMgr.GetAppCulture());
        }

        void OnLanguageChanged(object sender)
        {
            SetLanguage();
            // Item is the property name of the indexer, so bindings through this[key] re-read
            // their text.
            RaisePropertyChanged("Item");
        }

        void OnConfigFetched(object sender)
        {
            _labels = null;
        }
    }
}
