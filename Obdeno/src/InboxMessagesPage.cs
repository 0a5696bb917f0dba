using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The inbox (InboxMessagesPageViewModel): messages newest first, unread ones marked; tapping
    /// one marks it read and opens it on NotificationLandingPage.
    /// </summary>
    public class InboxMessagesPage : BaseContentPage<InboxMessagesPageViewModel>
    {
        public InboxMessagesPage()
        {
            ViewModel = new InboxMessagesPageViewModel();
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["Inbox"];
        }
    }
}
