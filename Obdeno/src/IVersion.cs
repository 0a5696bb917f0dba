/*
 * Exposes the app version as a string.
 */
namespace Obdeno
{
    public interface IVersion
    {
        string AppVersion { get; }
    }
}
