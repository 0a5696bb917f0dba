namespace Obdeno
{
    /// <summary>
    /// Static access to the registered brand strings.
    /// </summary>
    public static class BrandStrings
    {
        private static IBrandStrings Strings => AppContainer.Resolve<IBrandStrings>();

        public static string AppName => Strings.AppName;

        public static string ConfigDefaults => Strings.ConfigDefaults;
    }
}
