// Stand-in for the Android head's input method service: the soft keyboard.
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// There is no soft keyboard on the text screen, so hiding it does nothing.
    /// </summary>
    public class AndroidInputModeManager : IInputModeManager
    {
        public void HideKeyboard()
        {
        }
    }
}
