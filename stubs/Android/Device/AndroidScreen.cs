// Stand-in for the Android head's screen service: the phone's display, status bar and insets.
using Obdeno;
using Xamarin.Forms;

namespace Android.DeviceServices
{
    /// <summary>
    /// The host's screen with no insets: the status bar takes no room from the app's layout.
    /// </summary>
    public class AndroidScreen : IScreen
    {
        public float ScreenScaleFactor => AndroidHost.Density;

        public Rectangle SafeAreaInsets => Rectangle.Zero;

        public float NavBarOffset => 0;

        public void HideStatusBar()
        {
        }

        public void ShowStatusBar()
        {
        }
    }
}
