/*
 * View with a checked flag and a pressed state set through SetState.
 */
namespace Obdeno
{
    public interface IStateView
    {
        bool IsChecked { get; set; }

        void SetState(bool pressed);
    }
}
