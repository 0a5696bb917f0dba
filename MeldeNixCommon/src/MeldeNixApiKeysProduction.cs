using Obdeno;
namespace MeldeNix.Common
{   
    /// <summary>
    /// Brand API Keys.
    /// </summary>
    public class MeldeNixApiKeysProduction : MeldeNixApiKeys, IBrandApiKeys
    {
        /**
         * Salesforce Marketing Cloud
         */
        public override string SFMCAppId => "YOUR_SFMC_PRODUCTION_APP_ID";
        /// <summary>
        /// Registered only by MeldeNixContainerProduction, so these values reach the app only
        /// through the production context.
        /// </summary>
        public override string SFMCAccessToken => "YOUR_SFMC_PRODUCTION_ACCESS_TOKEN";
        public override string SFMCMID => "YOUR_SFMC_PRODUCTION_MID";

    }
}
