using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Tracking of one order line, shown as a modal from the order details: the line's tracking
    /// number under a bar whose close button dismisses it.
    /// </summary>
    public class OrderHistoryTrackingPage : XamlContentPage
    {
        public OrderHistoryTrackingPage(string trackingNo)
        {
            this.FindByName<NavigationBar>("navigationBar").Title = LocalizationService.GetText("TrackingNumber");
            this.FindByName<Label>("trackingNoLabel").Text = trackingNo;
        }
    }
}
