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
        /// Registered by MeldeNixContainerStaging and the default MeldeNixContainer, so these values
        /// reach the app through the staging context or the default container.
        /// </summary>
        public override string SFMCAccessToken => "YOUR_SFMC_STAGING_ACCESS_TOKEN";
        public override string SFMCMID => "YOUR_SFMC_STAGING_MID";
        
    }
}
