/*
 * Per-brand action prefix and app store URLs for Android and iOS.
 */
namespace Obdeno
{
    public interface IBrandUris
    {
        string ActionPrefix { get; }
        string AndroidPlayStoreUrl { get; }
        string IOSAppStoreUrl { get; }
    }
}
