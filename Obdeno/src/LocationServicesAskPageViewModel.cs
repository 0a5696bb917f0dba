/*
 * Location-services prompt. After base initialization it fills the inherited ask-page fields with
 * a configured background image and localized text about location-based shopping. Grant and
 * postpone come from the base class, and a failure there is reported with the location-services
 * error text.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	public class LocationServicesAskPageViewModel : AskPageViewModel
	{
        protected override string ScreenName => "Location Services Ask";
        protected override string AskErrorMessage => Localized["UnableToInitializeLocationServices"];

        private const string APP_VARIABLE_ID_LOCATIONSERVICES_IMAGE = "locationservices_image";

        protected override async Task Initialize()
        {
            await base.Initialize();

            BackgroundImage = StaticConfigurationManager.GetStaticImageUrl(APP_VARIABLE_ID_LOCATIONSERVICES_IMAGE);
            Title = Localized["LocationBasedShopping"];
            Description = Localized["GetAccessToInStoreEvents"];
            AskText = Localized["EnableLocationServices"];
        }
	}
}
