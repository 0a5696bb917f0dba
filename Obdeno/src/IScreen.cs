/*
 * Screen metrics and status bar control: scale factor, safe area insets as a Rectangle, and nav
 * bar offset.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public interface IScreen
    {
        float ScreenScaleFactor { get; }
        void HideStatusBar();
        void ShowStatusBar();
        Rectangle SafeAreaInsets { get; }
        float NavBarOffset { get; }
    }
}
