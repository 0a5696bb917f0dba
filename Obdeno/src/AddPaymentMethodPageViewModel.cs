using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Lists the payment methods the bag can be paid with. PaymentTask completes with the method
    /// tapped, or with null when the page is closed.
    /// </summary>
    public class AddPaymentMethodPageViewModel : CheckoutPageViewModelBase
    {
        private readonly TaskCompletionSource<PaymentMethod> _paymentSource = new TaskCompletionSource<PaymentMethod>();

        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        public AddPaymentMethodPageViewModel()
        {
            var paymentMethods = BillingMgr.PaymentMethods
                .Where(pm => BillingMgr.IsValid(pm.Id, BagMgr.MyBag))
                .Select(pm => new PaymentMethodViewModel(pm));
            PaymentMethods = new ObservableCollection<PaymentMethodViewModel>(paymentMethods);
        }

        protected override string ScreenName => "Add Payment Method";

        public Task<PaymentMethod> PaymentTask => _paymentSource.Task;

        public ObservableCollection<PaymentMethodViewModel> PaymentMethods { get; private set; }

        public bool HasPaymentMethods => PaymentMethods.Any();

        public ICommand SelectPaymentMethodCommand => new Command<PaymentMethodViewModel>(SelectPaymentMethod);

        /// <summary>
        /// Completes with null instead of popping; the checkout flow closes the page and shows
        /// the checkout sheet again.
        /// </summary>
        protected override void Close()
        {
            _paymentSource.TrySetResult(null);
        }

        /// <summary>
        /// A page popped any other way (for example with the back button) counts as closed.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _paymentSource.TrySetResult(null);
            await base.OnPopped();
        }

        private void SelectPaymentMethod(PaymentMethodViewModel paymentMethod)
        {
            if (paymentMethod != null)
            {
                _paymentSource.TrySetResult(paymentMethod.PaymentMethod);
            }
        }
    }
}
