namespace Obdeno
{
    /// <summary>
    /// Static access to the registered brand URIs.
    /// </summary>
    public static class BrandUris
    {
        private static IBrandUris Uris => AppContainer.Resolve<IBrandUris>();

        public static string ActionPrefix => Uris.ActionPrefix;
    }
}
