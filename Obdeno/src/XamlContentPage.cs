using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obdeno
{
    /// <summary>
    /// Full-screen page whose layout is the file named after the concrete class (for example
    /// ApplyDiscountsPage.xaml, written without x:Class). The layout is loaded before the derived
    /// constructor runs, so a page may look up its named elements in its constructor. A page
    /// whose layout has x:Class loads it itself with InitializeComponent.
    /// </summary>
    public class XamlContentPage : PageBase
    {
        /// <summary>
        /// Navigation bar of the page; when it is not set, the element named "navigationBar" in
        /// the page's layout is used.
        /// </summary>
        protected NavigationBar _navigationBar;

        public XamlContentPage()
        {
            BackgroundColor = Colors.BRAND_WHITE;
            XamlLayoutLoader.TryLoad(this, GetType());
        }

        /// <summary>
        /// Shows the bar's back button when the page has one to go back to, and its close button
        /// on the first page of a modal.
        /// </summary>
        public override void SetNavigationBarState(bool hasBackButton, bool isModal)
        {
            var navigationBar = _navigationBar ?? NameScope.GetNameScope(this)?.FindByName("navigationBar") as NavigationBar;
            if (navigationBar == null)
                return;

            navigationBar.IsBackButtonVisible = hasBackButton;
            navigationBar.IsCloseButtonVisible = isModal && !hasBackButton;
        }
    }
}
