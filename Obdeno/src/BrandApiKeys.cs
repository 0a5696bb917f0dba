namespace Obdeno
{
    /// <summary>
    /// Static access to the registered brand API keys.
    /// </summary>
    public static class BrandApiKeys
    {
        private static IBrandApiKeys Keys => AppContainer.Resolve<IBrandApiKeys>();

        public static string AppCenterIOSSecret => Keys.AppCenterIOSSecret;

        public static string AppCenterAndroidSecret => Keys.AppCenterAndroidSecret;
    }
}
