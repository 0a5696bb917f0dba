/*
 * Holds the brand's service keys. The three SFMC values are abstract, so each concrete keys class
 * supplies its own, while the Urban Airship, App Center and Branch values are fixed here and
 * shared by every subclass.
 */
namespace MeldeNix.Common
{
    /// <summary>
    /// Brand API Keys.
    /// </summary>
    public abstract class MeldeNixApiKeys
    {
        /// <summary>
        /// The staging and production subclasses override these, and the subclass the active
        /// container registers decides which values are read.
        /// </summary>
        public abstract string SFMCAppId { get; }
        public abstract string SFMCAccessToken { get; }
        public abstract string SFMCMID { get; }

        /**
         * Urban Airship
         */
        public string UrbanAirshipDevelopmentAppKey => "YOUR_URBAN_AIRSHIP_DEVELOPMENT_APP_KEY";
        public string UrbanAirshipDevelopmentAppSecret => "YOUR_URBAN_AIRSHIP_DEVELOPMENT_APP_SECRET";
        public string UrbanAirshipProductionAppKey => "YOUR_URBAN_AIRSHIP_PRODUCTION_APP_KEY";
        public string UrbanAirshipProductionAppSecret => "YOUR_URBAN_AIRSHIP_PRODUCTION_APP_SECRET";

        /**
         * Visual Studio App Center
         */
        public string AppCenterIOSSecret => "YOUR_APP_CENTER_IOS_SECRET";
        public string AppCenterAndroidSecret => "YOUR_APP_CENTER_ANDROID_SECRET";

        /**
         * Branch.io
         */
        public string BranchApiKey => "YOUR_BRANCH_API_KEY";
    }
}
