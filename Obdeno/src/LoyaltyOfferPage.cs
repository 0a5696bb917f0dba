using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// One loyalty offer, opened from the loyalty page's offer list: its coupon image, texts and
    /// the codes for online (EcomCode) and in-store (PosCode) use, each only where it applies.
    /// </summary>
    public class LoyaltyOfferPage : XamlContentPage
    {
        public LoyaltyOfferPage(LoyaltyOffer offer)
        {
            this.FindByName<NavigationBar>("navigationBar").Title = offer.Name;
            BindingContext = offer;
        }
    }
}
