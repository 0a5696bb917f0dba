/*
 * Read-only per-brand keys: App Center secrets for iOS and Android, a Branch API key, and the SFMC
 * settings.
 */
namespace Obdeno
{

    public interface IBrandApiKeys
    {
        string AppCenterIOSSecret { get; }
        string AppCenterAndroidSecret { get; }
        string BranchApiKey { get; }
        string SFMCAppId { get; }
        string SFMCAccessToken { get; }
        string SFMCMID { get; }
    }
}
