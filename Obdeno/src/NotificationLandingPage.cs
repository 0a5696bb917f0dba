using System.Linq;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Content of an inbox message: the message's date and title (InboxMessagePageTitleView) in
    /// the bar and its content page in the Airship web view. The inbox entry is the one whose
    /// AlertMessage is the given message; a page that fails to load is reported by the web view.
    /// </summary>
    public class NotificationLandingPage : XamlContentPage
    {
        public NotificationLandingPage(MarketingCloudMessage message)
        {
            var webView = this.FindByName<Airship.WebView>("webView");
            webView.Navigated += OnNavigated;

            var inboxMessage = message == null ? null : InboxMessagingCenter.GetAllMessages()?.FirstOrDefault(m => m.AlertMessage == message);
            if (inboxMessage != null)
            {
                this.FindByName<NavigationBar>("navigationBar").TitleView = new InboxMessagePageTitleView(inboxMessage.Title, inboxMessage.SentDate);
                webView.Source = inboxMessage.ContentUrl;
            }
        }

        private static void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            if (args.Result == WebNavigationResult.Failure)
            {
                ((Airship.WebView)sender).ShowLoadError($"Unable to load message {args.Url}");
            }
        }
    }
}
