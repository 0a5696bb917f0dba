// Stand-in for the Akavache SDK: its start-up call.
namespace Akavache
{
    /// <summary>
    /// Names the folder the caches keep their files in.
    /// </summary>
    public static class Registrations
    {
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
        }
    }
}
