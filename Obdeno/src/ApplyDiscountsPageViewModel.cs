/*
 * Shows the checkout discounts list and lets the user enter a promo code, start the gift-card flow
 * or apply a listed discount. Initialize loads the available discounts and marks the ones already
 * among the bag's coupons. AddPromoCode appends a newly applied coupon to the list. A
 * DISCOUNT_REMOVED message, handled only between OnAppearing and OnDisappeared, takes coupons and
 * gift cards out of the list. After each of these steps the promo entry is shown only while the
 * bag holds no coupons.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class ApplyDiscountsPageViewModel : CheckoutPageViewModelBase
    {
        #region Members

        private string _promoCode;

        private ObservableCollection<DiscountViewModel> _discounts;

        private bool _isApplyPromoCodeEnabled, _isPromoCodeVisible;

        #endregion
        
        #region Properties

        protected override string ScreenName => "Apply Discounts";

        public ObservableCollection<DiscountViewModel> Discounts
        {
            get => _discounts;
            set => SetProperty(ref _discounts, value);
        }

        public string PromoCode
        {
            get => _promoCode;
            set => SetProperty(ref _promoCode, value);
        }

        public bool IsApplyPromoCodeEnabled
        {
            get => _isApplyPromoCodeEnabled;
            set => SetProperty(ref _isApplyPromoCodeEnabled, value);
        }

        public bool IsPromoCodeVisible
        {
            get => _isPromoCodeVisible;
            set => SetProperty(ref _isPromoCodeVisible, value);
        }

        public ICommand AddPromoCodeCommand => new Command(AddPromoCode);

        public ICommand AddGiftCardCommand => new Command(AddGiftCard);

        public ICommand ApplyDiscountCommand => new Command<DiscountViewModel>(ApplyDiscount);

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        #endregion
        
        #region Methods

        /// <summary>
        /// IsBusy is cleared and base initialization still runs in the finally block, so a failed
        /// refresh does not leave the page busy.
        /// </summary>
        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                await RefreshDiscounts();
            }
            finally
            {
                IsBusy = false;
                await base.Initialize();
            }
        }

        protected internal override Task OnAppearing()
        {
            // Subscribed here and removed in OnDisappeared, so removals are handled only while the
            // page is showing.
            MessagingCenter.Subscribe<Discount>(this, Messages.DISCOUNT_REMOVED, OnDiscountRemoved);
            return base.OnAppearing();
        }

        protected internal override Task OnDisappeared()
        {
            MessagingCenter.Unsubscribe<Discount>(this, Messages.DISCOUNT_REMOVED);
            return base.OnDisappeared();
        }
		
        private async Task RefreshDiscounts()
        {
            var discounts = await DiscountManager.GetAvailableDiscounts();
            // Marks discounts already applied to the bag, matched by Equals. An applied coupon
            // with no matching available discount is not added to the list.
            foreach (var appliedDiscount in BagMgr.MyBag.Coupons)
            {
                var discount = discounts.FirstOrDefault(d => d.Equals(appliedDiscount));
                if (discount != null)
                {
                    discount.IsApplied = true;
                }
            }
            // The whole collection is replaced with models built from the flagged discounts,
            // rather than being edited in place.
            Discounts = new ObservableCollection<DiscountViewModel>(discounts.Select(d => new DiscountViewModel(d)));
            IsPromoCodeVisible = !BagMgr.MyBag.Coupons.Any();
        }

        private async void AddPromoCode()
        {
            // The typed text is used as both the coupon name and its code.
            var coupon = new DiscountCoupon { Name = _promoCode, Code = _promoCode };
            
            try
            {
                IsBusy = true;
                var discount = await DiscountManager.ApplyDiscount(coupon);
                // A null result leaves the list, the entry text and the promo visibility
                // unchanged.
                if (discount != null)
                {
                    discount.IsApplied = true;
                    Discounts.Add(new DiscountViewModel(discount));
                    PromoCode = string.Empty;
                    IsPromoCodeVisible = false;
                }
            }
            catch (OcapiApiException ex)
            {
                Logging.LogError("error adding coupon to bag", ex);
                // Only an invalid code shows an alert. Other API errors, like any other exception
                // below, are only logged, and busy is cleared either way.
                if (ex.ExceptionType.Equals(OcapiApiException.INVALID_COUPON_CODE))
                {
                    await AlertService.DisplayAlertAsync(Localized["ThePromoCodeIsInvalid"], null);
                }
            }
            catch (System.Exception ex)
            {
                Logging.LogError("error adding coupon to bag", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void AddGiftCard()
        {
            await CheckoutPageFlowManager.AddGiftCardDiscount();
        }

        /// <summary>
        /// Only coupons and gift cards are taken out of the list, matched by Equals (code or card
        /// number); other discount types only update promo visibility.
        /// </summary>
        private void OnDiscountRemoved(Discount discount)
        {
            if (discount is DiscountCoupon || discount is DiscountGiftCard)
            {
                var discountViewModel = Discounts.FirstOrDefault(d => d.Discount.Equals(discount));
                // If nothing matches, Remove gets null and removes nothing.
                Discounts.Remove(discountViewModel);
            }
            IsPromoCodeVisible = !BagMgr.MyBag.Coupons.Any();
        }

        private async void ApplyDiscount(DiscountViewModel discount)
        {
            IsBusy = true;
            try
            {
                // The item view model does the applying. Busy is cleared in finally even if that
                // call throws.
                await discount.ApplyDiscount();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
