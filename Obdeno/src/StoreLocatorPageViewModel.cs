/*
 * Exposes the store locator link with a mobile-app query flag appended, and requests location
 * permission once base initialization has finished.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    public class StoreLocatorPageViewModel : PageViewModel
    {
        protected override string ScreenName => "Store Locator";

        public string StoreLocatorUrl { get; private set; }

        public StoreLocatorPageViewModel()
        {
            var baseLink = StaticConfigurationManager.GetLink("storelocator");
            // The flag is added as a new query string after the configured link.
            StoreLocatorUrl = $"{baseLink}?ismobileapp=1";
        }

        protected override async Task Initialize()
        {
            await base.Initialize();
            await LocationManager.RequestLocationPermission();
        }
    }
}
