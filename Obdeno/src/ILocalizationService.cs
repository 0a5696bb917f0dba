/*
 * Localized text lookup by key, through an indexer or GetText.
 */
namespace Obdeno
{
    public interface ILocalizationService
    {
        string this[string key] { get; }
        string GetText(string key);
    }
}
