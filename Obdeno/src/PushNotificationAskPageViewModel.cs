/*
 * Push-notification prompt. After base initialization it fills the inherited ask-page fields with
 * a configured background image and localized text about exclusive deals. Grant and postpone come
 * from the base class, and a failure there is reported with the messaging error text.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class PushNotificationAskPageViewModel : AskPageViewModel
    {
        protected override string AskErrorMessage => Localized["UnableToInitializeMessaging"];
        protected override string ScreenName => "Push Notifications Ask";

        private const string APP_VARIABLE_ID_PUSHNOTIFICATION_IMAGE = "pushnotification_image";

        protected override async Task Initialize()
        {
            await base.Initialize();

            BackgroundImage = StaticConfigurationManager.GetStaticImageUrl(APP_VARIABLE_ID_PUSHNOTIFICATION_IMAGE);
            Title = Localized["InsiderAccess"];
            Description = Localized["GetNotifiedAboutExclusiveDeals"];
            AskText = Localized["EnablePushNotifications"];
        }
    }
}
