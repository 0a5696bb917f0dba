/*
 * Answers named feature switches from a cached flag list. Initialize copies the configuration
 * provider's flags into _flags; until it runs the list is empty and every switch reads false. Each
 * read looks up the current region and staging setting afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Feature switches from the configuration's feature flags, per region; the entry for the
    /// current stage wins. A flag with no entry is off. Reloaded by
    /// StaticConfigurationManager.Initialize.
    /// </summary>
    public static class FeatureFlagManager
    {
        private static IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private static IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private static List<FeatureFlagDto> _flags = new List<FeatureFlagDto>();

        public static bool IsUsingLoyalty => IsOn("loyalty");

        public static bool IsUsingAddressVerification => IsOn("address_verification");

        public static bool IsUsingKlarnaOSM => IsOn("klarna_osm");

        public static bool IsUsingBopis => IsOn("bopis");

        public static bool PerformAutomaticRedirect => IsOn("automatic_redirect");

        internal static void Initialize()
        {
            // ToList takes a snapshot, so later changes to the provider's flags take effect only
            // after another call.
            _flags = ConfigProvider.GetFeatureFlags().ToList();
        }

        private static bool IsOn(string id)
        {
            string region = RegionMgr.GetRegionCode();
            bool isStaging = PrefsService.GetStaging();
            // The id must match exactly and the region ignoring case. Among those matches, a flag
            // whose IsStaging equals the current setting sorts first, else the other is used.
            // Example: with staging on, flags false→true and true→false give false.
            return _flags.Where(f => f.Id == id && string.Equals(f.Region, region, StringComparison.InvariantCultureIgnoreCase))
                .OrderByDescending(f => f.IsStaging == isStaging)
                .FirstOrDefault()?.Value ?? false;
        }
    }
}
