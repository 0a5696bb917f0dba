using Obdeno;
namespace MeldeNix.Common
{   
    /// <summary>
    /// Brand API Keys.
    /// </summary>
    public class MeldeNixApiKeysStaging : MeldeNixApiKeys, IBrandApiKeys
    {
        /**
         * Salesforce Marketing Cloud
         */
        public override string SFMCAppId => "YOUR_SFMC_STAGING_APP_ID";
        /// <summary>
        /// Registered only by MeldeNixContainerStaging, so these values reach the app only through
        /// the staging context.
        /// </summary>
        public override string SFMCAccessToken => "YOUR_SFMC_STAGING_ACCESS_TOKEN";
        public override string SFMCMID => "YOUR_SFMC_STAGING_MID";
        
    }
}
