// Stand-in for Android.Runtime.ResourceIdManager: called by the generated Resource designer classes.
namespace Android.Runtime
{
    /// <summary>
    /// The resource ids are the constants compiled into the designer files; there is nothing to update.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
