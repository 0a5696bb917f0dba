/*
 * Title view that shows the message date in the month-day pattern of the default thread culture,
 * and the title in invariant upper case.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obdeno
{
    public partial class InboxMessagePageTitleView : StackLayout
    {
        public InboxMessagePageTitleView(string title, DateTime date)
        {
            InitializeComponent();

            dateLabel.Text = date.ToString("M", CultureInfo.DefaultThreadCurrentCulture);
            titleLabel.Text = title.ToUpperInvariant();
        }
    }
}
