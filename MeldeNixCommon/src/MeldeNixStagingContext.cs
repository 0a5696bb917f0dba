namespace MeldeNix.Common
{
    /// <summary>
    /// Used to dependency inject the bundle specific staging brand dependencies into the Android/iOS projects.
    /// </summary>
    public static class MeldeNixStagingContext
    {
        public static void InjectDependencies()
        {
            // Builds the staging container, so this must run before any brand service is resolved.
            new MeldeNixContainerStaging().Create();
        }
    }
}
