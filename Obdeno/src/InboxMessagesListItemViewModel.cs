/*
 * Holds one inbox entry for display: Title, Date and IsUnread are stored through the base
 * SetProperty helper, while Id and AlertMessage are plain auto-properties filled once when the
 * inbox list is built.
 */
using System;
namespace Obdeno
{
    public class InboxMessagesListItemViewModel : ViewModelBase
    {
        private string _title;

        private bool _isUnread;

        private DateTime _date;

        public string Id { get; set; }

        public MarketingCloudMessage AlertMessage { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, nameof(Title)); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value, nameof(Date)); }
        }

        public bool IsUnread
        {
            // The inbox page sets this to false when the entry is opened, so the row shows as read
            // without a reload.
            get { return _isUnread; }
            set { SetProperty(ref _isUnread, value, nameof(IsUnread)); }
        }
    }
}
