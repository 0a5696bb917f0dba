/*
 * Backs the payment-method checkout page. It builds the list of choices: a native wallet method
 * when the device can pay with it, then Klarna when billing offers it, then the saved payments. It
 * preselects the payment already on the bag. Selection, removal and billing-address changes all
 * feed CheckContinueEnabled, which decides whether Continue is allowed. Continue validates the
 * billing address when that view is visible and then completes PaymentTask with the chosen
 * payment, the billing address and the known addresses; Close completes it with null.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class PaymentMethodPageViewModel : CheckoutPageViewModelBase
    {
        private bool _hasPaymentMethods;
        private bool _isContinueEnabled;
        private bool _isBillingAddressVisible;
        private ObservableCollection<PaymentMethodItemViewModel> _paymentMethods;
        /// <summary>
        /// Completed at most once, by SetResult or by Close with null; later attempts are ignored.
        /// </summary>
        private readonly TaskCompletionSource<PaymentResult> _paymentSource;

        private PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        protected override string ScreenName => "Payment Method";

        public PaymentMethodPageViewModel()
        {
            _paymentSource = new TaskCompletionSource<PaymentResult>();
            PaymentMethods = new ObservableCollection<PaymentMethodItemViewModel>(GetPayments());
            HasPaymentMethods = PaymentMethods.Any();
            BillingAddressViewModel = new BillingAddressViewViewModel();
            if (HasPaymentMethods)
            {
                // Gift cards are skipped, so the first other payment on the bag is preselected;
                // for example, a bag holding a gift card and then Klarna preselects Klarna. A null
                // bag gives no preselection.
                var pam = BagMgr.MyBag?.Payments.FirstOrDefault(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
                if (pam != null)
                {
                    SelectInitialPayment(pam);
                    CheckContinueEnabled();
                }
                // Native payments need no billing address, so the address section is shown only
                // for a preselected non-native payment; with no preselection it stays hidden.
                IsBillingAddressVisible = pam != null && !pam.IsNative;
            }
        }

        protected internal override async Task OnPushed()
        {
            BillingAddressViewModel.UpdateBindings += BillingAddressChanged;
            await base.OnPushed();
        }
        protected internal override async Task OnPopped()
        {
            BillingAddressViewModel.UpdateBindings -= BillingAddressChanged;
            await base.OnPopped();
        }

        public ObservableCollection<PaymentMethodItemViewModel> PaymentMethods
        {
            get => _paymentMethods;
            set => SetProperty(ref _paymentMethods, value);
        }

        public BillingAddressViewViewModel BillingAddressViewModel { get; private set; }
        public Task<PaymentResult> PaymentTask => _paymentSource.Task;
        public bool IsBillingAddressVisible { get => _isBillingAddressVisible; set => SetProperty(ref _isBillingAddressVisible, value); }

        public bool HasPaymentMethods
        {
            get => _hasPaymentMethods;
            set => SetProperty(ref _hasPaymentMethods, value);
        }

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        public ICommand AddPaymentMethodCommand => new Command(AddPaymentMethod);
        public ICommand SelectPaymentMethodCommand => new Command<PaymentMethodItemViewModel>(SelectPaymentMethod);
        public ICommand EditPaymentMethodCommand => new Command<PaymentMethodItemViewModel>(EditPaymentMethod);
        public ICommand ContinueCommand => new Command(Continue);

        protected override void Close()
        {
            // The default for PaymentResult is null, so callers awaiting PaymentTask receive null
            // when the page closes this way.
            _paymentSource.TrySetResult(default);
        }

        private IEnumerable<PaymentMethodItemViewModel> GetPayments()
        {
            var pams = new List<PaymentMethodItemViewModel>();
            // The native entry is offered only when billing lists a native method, the device
            // service can pay, and that service's method id matches it.
            var nativeMethod = BillingMgr.PaymentMethods?.FirstOrDefault(p => p.IsNative);
            if (nativeMethod != null &&
                NativePayService.CanPay &&
                NativePayService.PaymentMethodId.Equals(nativeMethod.Id))
            {
                // Native and Klarna entries are built from a bare Payment holding only the method
                // id and are not editable; saved payments from PaymentManager are editable.
                pams.Add(new PaymentMethodItemViewModel(new Payment { PaymentMethodId = nativeMethod.Id }, false));
            }

            var klarnaMethod = BillingMgr.PaymentMethods?.FirstOrDefault(p => p.Id == PaymentMethod.KLARNA);
            if (klarnaMethod != null)
            {
                pams.Add(new PaymentMethodItemViewModel(new Payment { PaymentMethodId = klarnaMethod.Id }, false));
            }

            pams.AddRange(PaymentMgr.Payments.Select(pm => new PaymentMethodItemViewModel(pm, true)));
            return pams;
        }

        private void SelectInitialPayment(Payment payment)
        {
            // Credit cards share one method id, so they are matched on customer payment id; other
            // methods are matched on method id alone. A card that is not in the list selects
            // nothing.
            if (payment.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
            {
                var payMethod = PaymentMethods.FirstOrDefault(pm => pm.Payment.CustomerPaymentId != null && pm.Payment.CustomerPaymentId.Equals(payment.CustomerPaymentId));
                if (payMethod != null)
                {
                    payMethod.IsSelected = true;
                    return;
                }
            }
            else
            {
                var payMethod = PaymentMethods.FirstOrDefault(pm => pm.Payment.PaymentMethodId == payment.PaymentMethodId);
                if (payMethod != null)
                {
                    payMethod.IsSelected = true;
                }
            }
        }

        private async void AddPaymentMethod()
        {
            await CheckoutPageFlowManager.AddCreditCard();
        }

        private void SelectPaymentMethod(PaymentMethodItemViewModel paymentMethod)
        {
            foreach (var payment in PaymentMethods)
            {
                payment.IsSelected = false;
                payment.IsSelected = (payment == paymentMethod);
            }

            // Only the tapped item stays selected, and the address section is hidden for native
            // payments.
            IsBillingAddressVisible = !paymentMethod.Payment.IsNative;

            CheckContinueEnabled();
        }

        private async void EditPaymentMethod(PaymentMethodItemViewModel paymentMethod)
        {
            // CanEdit is true only for saved payments, so native and Klarna entries go to the
            // removal prompt instead.
            if (paymentMethod.CanEdit)
            {
                // This is a credit card
                await CheckoutPageFlowManager.EditPaymentMethod(paymentMethod.Payment);
            }
            else
            {
                // This is a payment that can no longer be used
                var message = paymentMethod.Payment.Name + " " + Localized["WillNoLongerBeAvailable"];
                var okButtonText = Localized["Remove"] + " " + paymentMethod.Payment.Name;
                var result = await AlertService.DisplayConfirmationAsync(message, okButtonText, Localized["Remove"], Localized["Cancel"]);
                if (result)
                {
                    // Removal affects only this page's list.
                    PaymentMethods.Remove(paymentMethod);
                    HasPaymentMethods = PaymentMethods.Any();
                    CheckContinueEnabled();
                    // The removed item keeps its IsSelected flag. If it was selected, the last
                    // remaining entry is selected, which also re-runs the Continue check that was
                    // just cleared.
                    if (paymentMethod.IsSelected && HasPaymentMethods)
                    {
                        // Select next available payment after the original is removed
                        SelectPaymentMethod(PaymentMethods.LastOrDefault());
                    }
                }
            }
        }

        private async void Continue()
        {
            IsBusy = true;
            // The address is validated only when the billing address view reports itself visible.
            // A result that is neither valid nor accepted anyway clears busy and leaves the task
            // pending, so the user can correct the address.
            if (BillingAddressViewModel.IsBillingAddressVisible)
            {
                var result = await AddressManager.IsValid(BillingAddressViewModel.Address, false);
                if (result.IsValid || result.UseAnyways)
                {
                    SetResult();
                }
                else
                {
                    IsBusy = false;
                }
            }
            else
            {
                SetResult();
            }
        }

        private void SetResult()
        {
            // Payment is null if nothing is selected; Addresses is copied into a new list from the
            // address view's rows.
            var paymentMethod = PaymentMethods.FirstOrDefault(pm => pm.IsSelected);
            _paymentSource.TrySetResult(new PaymentResult
            {
                Payment = paymentMethod?.Payment,
                BillingAddress = BillingAddressViewModel.Address,
                Addresses = BillingAddressViewModel.SelectAddressViewModel.Addresses.Select(a => a.Address).ToList()
            });
        }

        private void CheckContinueEnabled()
        {
            var paymentMethod = PaymentMethods.FirstOrDefault(pm => pm.IsSelected);
            // Example: a selected, unexpired native payment enables Continue even when the billing
            // address cannot continue; an expired payment never does.
            IsContinueEnabled = paymentMethod != null && !paymentMethod.IsExpired && (BillingAddressViewModel.CanContinue || paymentMethod.Payment.IsNative);
        }

        private void BillingAddressChanged(object sender, EventArgs args)
        {
            CheckContinueEnabled();
        }
    }
}
