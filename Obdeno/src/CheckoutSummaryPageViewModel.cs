/*
 * Builds the checkout summary from the bag manager's current bag, gift cards and discount sources,
 * then reports the user's decision through ResultTask. Initialize copies the totals into bindable
 * properties, gathers discounts through GetDiscounts, chooses which payment to show, and decides
 * whether checkout may proceed. The result source completes once: true from CompletePurchase, or
 * false from Close or when the page is popped.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Obdeno
{
    public class CheckoutSummaryPageViewModel : CheckoutPageViewModelBase
    {
        /// <summary>
        /// Whichever of CompletePurchase, Close or OnPopped runs first decides the result, because
        /// TrySetResult ignores every later attempt.
        /// </summary>
        readonly TaskCompletionSource<bool> _resultSource = new TaskCompletionSource<bool>();
        Payment _paymentMethod;
        decimal _subtotal;
        decimal _shippingTotal;
        decimal _grandTotal;
        decimal _tax;
        bool _hasPaymentMethod;
        string _paymentMethodImage;
        string _paymentMethodText;
        bool _isCheckoutEnabled;
        decimal _giftCardAmount;
        bool _hasGiftCards;
        bool _hasRetailDeliveryFee;
        ObservableCollection<SummaryBagItemViewModel> _items;
        ObservableCollection<DiscountItemViewModel> _discounts;

        BagManager BagMgr => AppContainer.Resolve<BagManager>();

        public ICommand CompleteCheckoutCommand => new Command(CompletePurchase);

        protected override string ScreenName => "Check Out Summary";

        public Task<bool> ResultTask => _resultSource.Task;

        protected override async Task Initialize()
        {
            // IsBusy is cleared in the finally block, so a failing base initialization or discount
            // lookup does not leave the page marked busy.
            IsBusy = true;
            try
            {
                await base.Initialize();
                Items = new ObservableCollection<SummaryBagItemViewModel>(BagMgr.MyBag.Items.Select(bi => new SummaryBagItemViewModel(bi)));
                SubTotal = BagMgr.MyBag.SubTotal;
                ShippingTotal = BagMgr.MyBag.ShippingTotal;
                Tax = BagMgr.MyBag.Tax;
                Discounts = new ObservableCollection<DiscountItemViewModel>(await GetDiscounts());
                HasGiftCards = BagMgr.GiftCards.Any();
                // The sum is stored negated so it displays as a deduction; for example, cards of
                // 30 and 25 give -55.
                GiftCardAmount = -BagMgr.GiftCards.Sum(gc => gc.Amount);
                // By default the first payment in the bag that is not a gift card is the one
                // shown.
                _paymentMethod = BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
                // When gift cards cover the whole bag total, the last gift-card payment is shown
                // instead; for example, GiftCardAmount -55 against a total of 50 gives 55 >= 50,
                // so this branch runs.
                if (HasGiftCards && -GiftCardAmount >= BagMgr.MyBag.Total)
                {
                    _paymentMethod = BagMgr.MyBag.Payments.LastOrDefault(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD);
                }
                GrandTotal = BagMgr.GrandTotal;

                HasPaymentMethod = _paymentMethod != null;
                PaymentMethodImage = _paymentMethod?.Image;
                PaymentMethodText = _paymentMethod?.Name;
                // Checkout needs a payment plus either a shipping address or a native payment,
                // which does not require an address.
                IsCheckoutEnabled = _paymentMethod != null && (BagMgr.ShippingAddress != null || _paymentMethod.IsNative);

                Shipment shipment = BagMgr.DefaultShipment;
                // The fee applies only to a shipment whose shipping method exists, is not store
                // pickup, and whose address state/province equals "CO". A missing shipment or
                // address makes the null-conditional chain false.
                HasRetailDeliveryFee = shipment?.ShippingMethod != null && !shipment.ShippingMethod.IsStorePickup && (shipment?.ShippingAddress?.StateProvince == "CO");
                if (HasRetailDeliveryFee)
                {
                    // The displayed tax is reduced by the fixed fee so that the fee can be listed
                    // on its own; for example, tax 5.00 becomes 4.73.
                    Tax -= RetailDeliveryFee;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ObservableCollection<SummaryBagItemViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public ObservableCollection<DiscountItemViewModel> Discounts
        {
            get => _discounts;
            private set => SetProperty(ref _discounts, value);
        }

        public decimal SubTotal
        {
            get => _subtotal;
            private set => SetProperty(ref _subtotal, value);
        }

        public decimal ShippingTotal
        {
            get => _shippingTotal;
            private set => SetProperty(ref _shippingTotal, value);
        }

        public decimal Tax
        {
            get => _tax;
            private set => SetProperty(ref _tax, value);
        }

        public bool HasRetailDeliveryFee
        {
            get => _hasRetailDeliveryFee;
            private set => SetProperty(ref _hasRetailDeliveryFee, value);
        }

        public decimal RetailDeliveryFee => 0.27M;

        public bool HasGiftCards
        {
            get => _hasGiftCards;
            private set => SetProperty(ref _hasGiftCards, value);
        }

        public decimal GiftCardAmount
        {
            get => _giftCardAmount;
            private set => SetProperty(ref _giftCardAmount, value);
        }

        public decimal GrandTotal
        {
            get => _grandTotal;
            private set => SetProperty(ref _grandTotal, value);
        }

        public bool HasPaymentMethod
        {
            get => _hasPaymentMethod;
            private set => SetProperty(ref _hasPaymentMethod, value);
        }

        public string PaymentMethodImage
        {
            get => _paymentMethodImage;
            private set => SetProperty(ref _paymentMethodImage, value);
        }

        public string PaymentMethodText
        {
            get => _paymentMethodText;
            private set => SetProperty(ref _paymentMethodText, value);
        }

        public bool IsCheckoutEnabled
        {
            get => _isCheckoutEnabled;
            private set => SetProperty(ref _isCheckoutEnabled, value);
        }

        protected override void Close()
        {
            IsBusy = true;
            _resultSource.TrySetResult(false);
        }

        /// <summary>
        /// Completes with false so that a caller awaiting ResultTask is released when the page is
        /// popped; this has no effect if a result was already set.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _resultSource.TrySetResult(false);
            await base.OnPopped();
        }

        void CompletePurchase()
        {
            // Checkout is disabled and the page marked busy before true is reported, so the view
            // blocks further input while the caller processes the purchase.
            IsCheckoutEnabled = false;
            IsBusy = true;
            _resultSource.TrySetResult(true);
        }

        /// <summary>
        /// Builds the list in display order: coupons, then the rewards discount if one exists, then
        /// promotions, then the bag manager's shipping discounts. Each entry becomes a
        /// DiscountItemViewModel, which negates its amount.
        /// </summary>
        async Task<IEnumerable<DiscountItemViewModel>> GetDiscounts()
        {
            IEnumerable<DiscountCoupon> coupons = await DiscountManager.GetCoupons();
            List<DiscountItemViewModel> discountVMs = coupons.Select(d => new DiscountItemViewModel(d)).ToList();
            Discount rewardsDiscount = DiscountManager.GetRewardsDiscount();
            if (rewardsDiscount != null)
            {
                discountVMs.Add(new DiscountItemViewModel(rewardsDiscount));
            }
            IEnumerable<DiscountPromotion> promotions = await DiscountManager.GetPromotions();
            discountVMs.AddRange(promotions.Select(p => new DiscountItemViewModel(p)));
            discountVMs.AddRange(BagMgr.ShippingDiscounts.Select(sd => new DiscountItemViewModel(sd)));
            return discountVMs;
        }
    }
}
