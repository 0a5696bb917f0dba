namespace MeldeNix.Common
{
    /// <summary>
    /// Used to dependency inject the bundle specific production brand dependencies into the Android/iOS projects.
    /// </summary>
    public static class MeldeNixProductionContext
    {
        public static void InjectDependencies()
        {
            // Builds the production container, so this must run before any brand service is
            // resolved.
            new MeldeNixContainerProduction().Create();
        }
    }
}
