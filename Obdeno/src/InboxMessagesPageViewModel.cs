/*
 * Shows the inbox as a list of item models, newest first, built from InboxMessagingCenter.
 * Initialize loads the list once. Between OnPushed and OnPopped the page is subscribed to
 * InboxUpdated and rebuilds the whole list on each event. Opening an entry marks it read both in
 * the messaging center and on the item, then presents its alert message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class InboxMessagesPageViewModel : PageViewModel
    {
        private ObservableCollection<InboxMessagesListItemViewModel> _messages;

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName
        {
            get { return "Notifications"; }
        }

        public InboxMessagesPageViewModel()
        {
            // Starts busy so the page shows loading until the first ReloadMessages completes; its
            // finally block clears the flag.
            IsBusy = true;
        }

        #region Observable Properties

        public ObservableCollection<InboxMessagesListItemViewModel> Messages
        {
            get { return _messages; }
            set { SetProperty(ref _messages, value, nameof(Messages)); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The expression body builds a new Command on every read, each taking the tapped item as
        /// its parameter.
        /// </summary>
        public Command<InboxMessagesListItemViewModel> OpenMessageDetailsCommand => new Command<InboxMessagesListItemViewModel>(OpenMessageDetails);

        #endregion

        protected override async Task Initialize()
        {
            await base.Initialize();

            // Null is passed because ReloadMessages ignores its argument.
            ReloadMessages(null);
        }

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();

            // The event payload is passed along but ignored, so each update re-reads every message
            // from GetAllMessages.
            InboxMessagingCenter.Subscribe(this, MessagingEvent.InboxUpdated, (item) => ReloadMessages(item));
        }

        protected internal override async Task OnPopped()
        {
            // Unsubscribing here stops inbox updates from reloading the list after the page is
            // popped.
            InboxMessagingCenter.Unsubscribe(this);

            await base.OnPopped();
        }

        private void ReloadMessages(string dummy)
        {
            try
            {
                var messages = InboxMessagingCenter.GetAllMessages();

                // On null the previous Messages stay in place, and finally still clears IsBusy.
                if (messages == null)
                {
                    return;
                }

                // Entries with a null or empty Id are dropped, because Id is what marks a message
                // read. The rest are sorted by SentDate descending, so messages sent on the 1st,
                // 3rd and 2nd show as 3rd, 2nd, 1st. The collection is replaced rather than edited
                // in place.
                Messages = new ObservableCollection<InboxMessagesListItemViewModel>(messages?.Where(i => !String.IsNullOrEmpty(i.Id)).OrderByDescending(m => m.SentDate).Select(x => new InboxMessagesListItemViewModel
                {
                    Id = x.Id,
                    Title = x.Title,
                    IsUnread = x.IsUnread,
                    Date = x.SentDate,
                    AlertMessage = x.AlertMessage
                }));
            }
            catch (Exception ex)
            {
                // A load failure is reported with a localized text, and IsBusy still ends false.
                HandleException(Localized["UnableToLoadMessages"], ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// No caller awaits this async void handler, so its own catch is the only place exceptions
        /// from marking or navigating are handled.
        /// </summary>
        private async void OpenMessageDetails(InboxMessagesListItemViewModel message)
        {
            try
            {
                InboxMessagingCenter.MarkMessageRead(message.Id);
                message.IsUnread = false;

                await NavService.PresentNotificationLandingPage(message.AlertMessage);
            }
            catch(Exception ex)
            {
                App.HandleException(Localized["UnableToLoadMessage"], ex);
            }
        }
    }
}
