using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The store locator web page (StoreLocatorPageViewModel.StoreLocatorUrl) in a web view; the
    /// view model asks for the location permission when the page first appears.
    /// </summary>
    public class StoreLocatorPage : BaseContentPage<StoreLocatorPageViewModel>
    {
        public StoreLocatorPage()
        {
            ViewModel = new StoreLocatorPageViewModel();
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["StoreLocator"];
        }
    }
}
