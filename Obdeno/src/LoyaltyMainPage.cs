using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Root page of the Loyalty tab (LoyaltyMainPageViewModel): a strip of the configured tabs,
    /// the card number and rewards balance, and below them what the selected tab shows: the
    /// overview card with the tier table (summary), the offers (each opens LoyaltyOfferPage), the
    /// tier table (benefits) or the challenge tiles (each opens its link). ChangeTab on the view
    /// model switches what is shown.
    /// </summary>
    public class LoyaltyMainPage : BaseContentPage<LoyaltyMainPageViewModel>
    {
        public LoyaltyMainPage()
        {
            OpenOfferCommand = new Command<LoyaltyOffer>(OpenOffer);
            ViewModel = new LoyaltyMainPageViewModel();
        }

        /// <summary>
        /// Bound by the offer rows, with the offer as parameter.
        /// </summary>
        public ICommand OpenOfferCommand { get; }

        private async void OpenOffer(LoyaltyOffer offer)
        {
            try
            {
                await NavService.PresentLoyaltyOfferPage(offer);
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
