/*
 * Opens the given URL string in a browser.
 */
namespace Obdeno
{
    public interface IBrowserService
    {
        void OpenUrl(string url);
    }
}
