/*
 * Drives the add-or-edit credit card sheet, combining a card sub-view model with a billing address
 * sub-view model and returning a PaymentResult through ResultTask. Both sub-view models raise
 * UpdateBindings, which recomputes whether Continue is enabled and whether the billing section
 * shows. Continue picks the billing address, verifies it only when it was newly typed, and
 * completes the task. Close, popping and Delete complete the task with an empty PaymentResult.
 * Reset installs a fresh completion source so the same sheet can be used for another round.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System;
using Xamarin.Forms;

namespace Obdeno
{
    public class CreditCardSheetViewModel : CheckoutPageViewModelBase, IResettablePage<PaymentResult>
    {
        /// <summary>
        /// This field is not readonly because Reset replaces it; after a Reset, callers must read
        /// ResultTask again to await the new round.
        /// </summary>
        TaskCompletionSource<PaymentResult> _paymentSource = new TaskCompletionSource<PaymentResult>();
        bool _isContinueEnabled;
        bool _isBillingAddressVisible;

        BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        BagManager BagMgr => AppContainer.Resolve<BagManager>();
        IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        public CreditCardSheetViewModel(Payment creditCard)
        {
            BillingAddressViewModel = new BillingAddressViewViewModel();
            BillingAddressViewModel.UpdateBindings += UpdateBindings;
            CreditCardViewModel = new CreditCardViewViewModel(creditCard);
            CreditCardViewModel.UpdateBindings += UpdateBindings;
        }

        public Task<PaymentResult> ResultTask => _paymentSource.Task;

        public ICommand ContinueCommand => new Command(Continue);

        public ICommand DeleteCommand => new Command(Delete);

        public BillingAddressViewViewModel BillingAddressViewModel { get; private set; }

        public CreditCardViewViewModel CreditCardViewModel { get; private set; }

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        public bool IsBillingAddressVisible
        {
            get => _isBillingAddressVisible;
            set => SetProperty(ref _isBillingAddressVisible, value);
        }

        /// <summary>
        /// Deleting is offered only when an existing card is being edited.
        /// </summary>
        public bool IsDeleteVisible => CreditCardViewModel.IsEditing;

        public string SheetTitle => CreditCardViewModel.IsEditing ? Localized["EditCreditCard"] : Localized["AddCreditCard"];

        protected override string ScreenName => "Credit Card Sheet";

        public void Reset()
        {
            _paymentSource = new TaskCompletionSource<PaymentResult>();
        }

        protected override void Close()
        {
            _paymentSource.TrySetResult(new PaymentResult());
        }

        protected internal override async Task OnPopped()
        {
            _paymentSource.TrySetResult(new PaymentResult());
            await base.OnPopped();
        }

        /// <summary>
        /// Sets the payment amount to the bag total, then picks the billing address in priority
        /// order: the shipping address when that option is on, else the selected saved address,
        /// else the typed address. Only the typed address is verified, and it passes if it is valid
        /// or if the user chose to use it anyway. Otherwise Continue is re-enabled for another try
        /// and the task stays pending.
        /// </summary>
        async void Continue()
        {
            IsContinueEnabled = false;
            IsBusy = true;
            try
            {
                Payment payment = CreditCardViewModel.CreditCard;
                payment.Amount = BagMgr.MyBag.Total;
                Address address = BillingAddressViewModel.Address;
                bool isValid = true;
                if (BillingAddressViewModel.UseShippingAddress)
                {
                    address = BagMgr.ShippingAddress;
                }
                else if (BillingAddressViewModel.SelectAddressViewModel.Addresses.Any(a => a.IsSelected))
                {
                    AddressItemViewModel selectedAddress = BillingAddressViewModel.SelectAddressViewModel.Addresses.FirstOrDefault(a => a.IsSelected);
                    address = selectedAddress.Address;
                }
                else
                {
                    address = BillingAddressViewModel.AddressViewModel.Address;
                    AddressVerificationResult result = await AddressManager.IsValid(address, false);
                    isValid = result.IsValid || result.UseAnyways;
                }

                if (isValid)
                {
                    // Passing this sheet as ResettablePage lets the receiver call Reset and show
                    // the sheet again.
                    PaymentResult paymentResult = new PaymentResult
                    {
                        Payment = payment,
                        BillingAddress = address,
                        Addresses = BillingAddressViewModel.SelectAddressViewModel.Addresses.Select(a => a.Address).ToList(),
                        ResettablePage = this
                    };
                    _paymentSource.TrySetResult(paymentResult);
                }
                else
                {
                    IsContinueEnabled = true;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Continue needs a valid card plus either a usable billing address or edit mode, where no
        /// billing address is collected. The billing section shows only for a valid card that is
        /// being added, not edited.
        /// </summary>
        void UpdateBindings()
        {
            IsContinueEnabled = CreditCardViewModel.IsCreditCardValid && (BillingAddressViewModel.CanContinue || CreditCardViewModel.IsEditing);
            IsBillingAddressVisible = CreditCardViewModel.IsCreditCardValid && !CreditCardViewModel.IsEditing;
        }

        /// <summary>
        /// After the user confirms, deletes the card through the payment manager and then the
        /// billing manager, and completes with an empty result. Cancelling leaves the sheet open
        /// with its task pending.
        /// </summary>
        async void Delete()
        {
            bool shouldDelete = await AlertService.DisplayConfirmationAsync(Localized["DeleteCreditCardPrompt"], Localized["DeleteCreditCard"], Localized["Delete"], Localized["Cancel"]);
            if (shouldDelete)
            {
                await PaymentMgr.DeletePayment(CreditCardViewModel.CreditCard);
                await BillingMgr.DeletePayment(CreditCardViewModel.CreditCard);
                _paymentSource.TrySetResult(new PaymentResult());
            }
        }

        /// <summary>
        /// Event adapter that routes both sub-view models' UpdateBindings events to the
        /// parameterless overload.
        /// </summary>
        void UpdateBindings(object sender, EventArgs args)
        {
            UpdateBindings();
        }
    }
}
