/*
 * Three-state marker for whether an action has results, has none, or is not yet set.
 */
namespace Obdeno
{
    public enum ActionVisibilityState
    {
        NotSet,
        HasResults,
        NoResults
    }
}
