/*
 * Builds the checkout summary: whether a shipping address and a payment method are set, their
 * display text, and the bag total. Initialize runs InitializeShipping before InitializePayment and
 * then reads the total. Either step may first remove a bag address or payment that was never
 * saved. The SetProperty override raises a change for IsContinueEnabled after each property routed
 * through it, so the continue state follows the flags. The commands hand navigation to
 * CheckoutPageFlowManager.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class CheckoutPageViewModel : CheckoutPageViewModelBase
    {
        #region Members
        private bool _hasShippingAddress;

        private bool _hasPaymentMethod;

        private bool _isShippingRequired;

        private bool _isNativePayment;

        private string _addressText;

        private string _paymentMethodText;

        private string _paymentMethodImage;

        private decimal _total;

        #endregion
        
        #region Properties

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();

        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        
        protected override string ScreenName => "Check Out";

        public ICommand AddAddressCommand => new Command(AddAddress);

        public ICommand AddPaymentMethodCommand => new Command(AddPaymentMethod);

        public ICommand SummaryCommand => new Command(ShowSummary);

        public ICommand CompletePurchaseCommand => new Command(CompletePurchase);

        public bool HasShippingAddress
        {
            get => _hasShippingAddress;
            set => SetProperty(ref _hasShippingAddress, value);
        }

        public bool HasPaymentMethod
        {
            get => _hasPaymentMethod;
            set => SetProperty(ref _hasPaymentMethod, value);
        }

        public bool IsShippingRequired
        {
            get => _isShippingRequired;
            set => SetProperty(ref _isShippingRequired, value);
        }

        public bool IsNativePayment
        {
            get => _isNativePayment;
            set => SetProperty(ref _isNativePayment, value);
        }

        /// <summary>
        /// Needs a payment method and, unless shipping is not required, a shipping address.
        /// </summary>
        public bool IsContinueEnabled => HasPaymentMethod && (HasShippingAddress || !IsShippingRequired);

        public string AddressText
        {
            get => _addressText;
            // The text properties call the base setter directly, so they do not raise
            // IsContinueEnabled.
            set => base.SetProperty(ref _addressText, value);
        }

        public string PaymentMethodText
        {
            get => _paymentMethodText;
            set => base.SetProperty(ref _paymentMethodText, value);
        }

        public string PaymentMethodImage
        {
            get => _paymentMethodImage;
            set => base.SetProperty(ref _paymentMethodImage, value);
        }

        public decimal Total
        {
            get => _total;
            set => base.SetProperty(ref _total, value);
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Payment runs after shipping, and the total is read last, after any bag changes those
        /// steps make.
        /// </summary>
        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                await InitializeShipping();
                await InitializePayment();

                Total = BagMgr.GrandTotal;
                
                await base.Initialize();
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Every change through this override also notifies IsContinueEnabled, which has no setter
        /// of its own.
        /// </summary>
        protected internal override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = "")
        {
            base.SetProperty(ref storage, value, propertyName);
            RaisePropertyChanged(nameof(IsContinueEnabled));
            return true;
        }

        private async void AddAddress()
        {
            await CheckoutPageFlowManager.ShippingMethod();
        }

        private async void AddPaymentMethod()
        {
            await CheckoutPageFlowManager.DoPaymentMethod();
        }

        private async void ShowSummary()
        {
            await CheckoutPageFlowManager.Summary();
        }

        private async void CompletePurchase()
        {
            IsBusy = true;
            await CheckoutPageFlowManager.CompletePurchase();
        }

        private async Task InitializeShipping()
        {
            //delete shipping address if it was added in Delivery but not saved as an Address
            if (BagMgr.DefaultShipment?.ShippingMethod == null || BagMgr.DefaultShipment.ShippingMethod.IsLocalPickup == false)
            {
                // Skipped for local pickup. The bag address is matched against saved addresses by
                // Equals.
                if (BagMgr.ShippingAddress != null && !AddressManager.Addresses.Any(a => a.Equals(BagMgr.ShippingAddress)))
                {
                    await BagMgr.ClearShippingAddress();
                }
            }
            var shipping = BagMgr.ShippingAddress;
            HasShippingAddress = shipping != null;
            if (HasShippingAddress)
            {
                // Only the street address and AptSuite are shown, joined by a space.
                AddressText = $"{shipping.StreetAddress} {shipping.AptSuite}";
            }
        }

        private async Task InitializePayment()
        {
            // Gift cards are skipped, so the main payment is considered first.
            var payment = BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
            // Only credit cards are checked, by CustomerPaymentId against the saved payments.
            if (payment != null 
                && payment.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD)
                && PaymentMgr.Payments.Any(p => p.CustomerPaymentId.Equals(payment.CustomerPaymentId)) == false)
            {
                //delete payment if it was added in Billing (with Continue button) but not saved as a Payment
                await BillingMgr.DeletePayment(payment);
                payment = null;
            }
            if (payment == null)
            {
                // All is also true for an empty payment list, so this branch also runs when there
                // are no payments.
                if (BagMgr.MyBag.Payments.All(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD))
                {
                    var giftCardDiscountsAmount = BagMgr.MyBag.Payments.Sum(p => p.Amount);
                    // Example: gift cards of 30 and 25 sum to 55; with a bag total of 50, the last
                    // payment becomes the method. A zero total falls back to subtotal plus
                    // shipping.
                    var bagDiscountsAmount = BagMgr.MyBag.Total == 0 ? BagMgr.MyBag.SubTotal + BagMgr.MyBag.ShippingTotal : BagMgr.MyBag.Total;
                    if (giftCardDiscountsAmount >= bagDiscountsAmount)
                    {
                        payment = BagMgr.MyBag.Payments.LastOrDefault();
                    }
                }
                // Falls back to native pay when it is available and BillingManager lists its
                // method, setting a new payment on the bag.
                if (payment == null && NativePayService.CanPay)
                {
                    var paymentMethod = BillingMgr.PaymentMethods.FirstOrDefault(pm => pm.Id == NativePayService.PaymentMethodId);
                    if (paymentMethod != null)
                    {
                        payment = new Payment { PaymentMethodId = paymentMethod.Id };
                        await BagMgr.SetPayment(payment);
                    }
                }
            }
            // A native payment counts only while native pay can still be used.
            HasPaymentMethod = payment != null && (!payment.IsNative || (payment.IsNative && NativePayService.CanPay));
            if (HasPaymentMethod)
            {
                PaymentMethodText = payment.Name;
                PaymentMethodImage = payment.Image;
                IsNativePayment = payment.IsNative;
            }
            // Shipping is required unless the chosen payment is native.
            IsShippingRequired = !HasPaymentMethod || !payment.IsNative;
        }

        #endregion
    }
}
