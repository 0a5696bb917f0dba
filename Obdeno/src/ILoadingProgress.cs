/*
 * Advances loading progress by the given amount.
 */
namespace Obdeno
{
    public interface ILoadingProgress
    {
        void IncrementProgress(double value);
    }
}
