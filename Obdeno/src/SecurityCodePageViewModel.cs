/*
 * Backs the security-code page that asks for a saved card's CCV before the purchase completes.
 * ValidateCCV checks the entered code through BillingManager. UpdateBindings also runs on
 * billing-address changes; it shows the billing section only for a non-empty, valid code, and
 * enables Complete Purchase only when the billing address can also continue. CompletePurchase
 * stores the code on the card and completes PaymentTask with the card, the chosen billing address
 * and the known addresses; Close and OnPopped complete it with null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class SecurityCodePageViewModel : CheckoutPageViewModelBase
    {
        private readonly Payment _creditCard;
        private readonly TaskCompletionSource<PaymentRequestResult> _paymentSource = new TaskCompletionSource<PaymentRequestResult>();
        /// <summary>
        /// Starts true so no invalid-code message shows before anything is typed.
        /// </summary>
        private bool _isCCVValid = true;
        private string _ccv;
        private bool _isCompletePurchaseEnabled;
        private bool _isBillingAddressVisible;
        private Address _billingAddress;

        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        protected override string ScreenName => "Security Code";

        public SecurityCodePageViewModel(Payment paymentCreditCard)
        {
            _creditCard = paymentCreditCard;
            // The bag's billing address is the default; MyBag is dereferenced directly, so a bag
            // must exist when this page is built.
            _billingAddress = BagMgr.MyBag.BillingAddress;
            BillingAddressViewModel = new BillingAddressViewViewModel();
            BillingAddressViewModel.UpdateBindings += UpdateBindings;
            // The expected code length comes from BillingManager for this card.
            SecurityCodeLength = BillingMgr.GetSecurityCodeLength(paymentCreditCard.PaymentCard);
        }

        public Task<PaymentRequestResult> PaymentTask => _paymentSource.Task;
        public ICommand CompletePurchaseCommand => new Command(CompletePurchase);

        public string CreditCardImage => _creditCard.Image;
        public string CreditCardText => _creditCard.Name;
        public string CCVRequiredText => Localized["CCV"] + " " + Localized["Required"];
        public string CCVInvalidText => Localized["CCV"] + " " + Localized["Invalid"];
        public int SecurityCodeLength { get; private set; }

        public string CCV
        {
            get => _ccv;
            set => SetProperty(ref _ccv, value);
        }

        public bool IsCCVValid
        {
            get => _isCCVValid;
            set => SetProperty(ref _isCCVValid, value);
        }

        public bool IsCompletePurchaseEnabled { get => _isCompletePurchaseEnabled; set => SetProperty(ref _isCompletePurchaseEnabled, value); }
        public bool IsBillingAddressVisible { get => _isBillingAddressVisible; set => SetProperty(ref _isBillingAddressVisible, value); }

        public BillingAddressViewViewModel BillingAddressViewModel { get; private set; }

        public void ValidateCCV()
        {
            // An empty code counts as valid here, so no error shows on a blank field;
            // UpdateBindings still keeps the button disabled for it.
            IsCCVValid = string.IsNullOrEmpty(CCV) || GetIsCCVValid();
            // The option to reuse the shipping address appears only with a valid code and a
            // shipping address on file.
            BillingAddressViewModel.IsUseShippingAddressVisible = _isCCVValid && BillingAddressViewModel.HasShippingAddress;
            UpdateBindings();
        }

        private bool GetIsCCVValid()
        {
            return BillingMgr.IsCCVValid(_creditCard.PaymentCard.Number, CCV);
        }

        private void CompletePurchase()
        {
            IsBusy = true;
            // The code is written onto the card object itself, so the Payment returned in the
            // result carries it.
            _creditCard.PaymentCard.SecurityCode = CCV;

            // The bag's address is kept unless there was none or the view holds a valid address.
            // Example: with a bag address and an invalid edited address, the bag address is sent.
            if (_billingAddress == null || BillingAddressViewModel.IsAddressValid)
            {
                _billingAddress = BillingAddressViewModel.Address;
            }

            _paymentSource.TrySetResult(new PaymentRequestResult
            {
                Payment = new PaymentResult
                {
                    Payment = _creditCard,
                    BillingAddress = _billingAddress,
                    Addresses = BillingAddressViewModel.SelectAddressViewModel.Addresses.Select(a => a.Address).ToList()
                }
            });
        }

        protected override void Close()
        {
            _paymentSource.TrySetResult(default);
        }

        protected internal override async Task OnPopped()
        {
            // If CompletePurchase already completed the task, this null result is ignored.
            _paymentSource.TrySetResult(default);
            await base.OnPopped();
        }

        private void UpdateBindings()
        {
            IsBillingAddressVisible = !string.IsNullOrEmpty(CCV) && IsCCVValid;
            IsCompletePurchaseEnabled = !string.IsNullOrEmpty(CCV) && IsCCVValid && BillingAddressViewModel.CanContinue;
        }

        /// <summary>
        /// Adapter that lets the parameterless refresh handle the billing view's UpdateBindings
        /// event.
        /// </summary>
        private void UpdateBindings(object sender, EventArgs args)
        {
            UpdateBindings();
        }
    }
}
