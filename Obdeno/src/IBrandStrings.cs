/*
 * Read-only per-brand text: app name, hashtag, Branch domains, offers brand and config defaults.
 */
namespace Obdeno
{
    public interface IBrandStrings
    {
        string AppName { get; }
        string HashTag { get; }
        string[] BranchDomains { get; }
        string OffersBrand { get; }
        string ConfigDefaults { get; }
    }
}
