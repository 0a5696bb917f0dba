/*
 * Presents one PaymentMethod for display, exposing its name and image; HasImage is false for a
 * null or empty image path.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class PaymentMethodViewModel : ViewModelBase
    {
        public PaymentMethodViewModel(PaymentMethod paymentMethod)
        {
            PaymentMethod = paymentMethod;
        }

        public PaymentMethod PaymentMethod { get; private set; }
        public string Name => PaymentMethod.Name;
        public string Image => PaymentMethod.Image;
        public bool HasImage => !string.IsNullOrEmpty(Image);
    }
}
