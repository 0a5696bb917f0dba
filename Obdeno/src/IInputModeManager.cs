/*
 * Hides the on-screen keyboard on request.
 */
namespace Obdeno
{
    public interface IInputModeManager
    {

        void HideKeyboard();

    }
}
