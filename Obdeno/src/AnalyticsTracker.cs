/*
 * Fans each analytics event out to two trackers, FirebaseAnalyticsEventTracker and
 * AppCenterEventTracker, so a caller reports a user action with one static call. Firebase mostly
 * receives the full objects, such as bag items, totals, coupons, orders and product lists. App
 * Center gets only an identifier, a name or no argument at all. No state is kept: each method
 * forwards its arguments in a fixed order, and since nothing is caught, an exception from the
 * first tracker skips the second.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public static class AnalyticsTracker
    {
        public static void TrackScreenView(string screenName)
        {
            FirebaseAnalyticsEventTracker.TrackScreenView(screenName);
            AppCenterEventTracker.TrackScreenView(screenName);
        }

        public static void TrackShared(string contentType, string contentId)
        {
            // Unlike its neighbours, this method calls App Center first, and App Center receives
            // only the content type, not the id.
            AppCenterEventTracker.TrackShared(contentType);
            FirebaseAnalyticsEventTracker.TrackShare(contentType, contentId);
        }

        public static void TrackViewBag(IEnumerable<BagItem> items, decimal total)
        {
            FirebaseAnalyticsEventTracker.TrackViewCart(items, total);
            AppCenterEventTracker.TrackViewBag();
        }

        /// <summary>
        /// sku must not be null because its Code is read for App Center; the same holds wherever an
        /// argument is dereferenced, as with shipping.Id, payment.PaymentMethodId and
        /// order.OrderNo.
        /// </summary>
        public static void TrackAddToBag(BagItem item, Sku sku)
        {
            FirebaseAnalyticsEventTracker.TrackAddToCart(item, sku);
            AppCenterEventTracker.TrackAddToBag(sku.Code);
        }

        public static void TrackRemoveFromBag(BagItem bagItem, Sku sku)
        {
            FirebaseAnalyticsEventTracker.TrackRemoveFromCart(bagItem, sku);
            AppCenterEventTracker.TrackRemoveFromBag(sku.Code);
        }

        public static void TrackAddShippingInfo(ShippingMethod shipping, IEnumerable<BagItem> items)
        {
            FirebaseAnalyticsEventTracker.TrackAddShippingInfo(shipping, items);
            AppCenterEventTracker.TrackAddShippingInfo(shipping.Id);
        }

        public static void TrackAddPaymentInfo(Payment payment, decimal total, IEnumerable<BagItem> items)
        {
            FirebaseAnalyticsEventTracker.TrackAddPaymentInfo(payment, total, items);
            AppCenterEventTracker.TrackAddPaymentInfo(payment.PaymentMethodId);
        }

        public static void TrackBeginCheckout(decimal subtotal, DiscountCoupon coupon, IEnumerable<BagItem> items)
        {
            FirebaseAnalyticsEventTracker.TrackBeginCheckout(subtotal, coupon, items);
            AppCenterEventTracker.TrackBeginCheckout();
        }

        public static void TrackPurchase(CheckoutOrder order, IEnumerable<BagItem> items)
        {
            FirebaseAnalyticsEventTracker.TrackPurchase(order, items);
            AppCenterEventTracker.TrackPurchase(order.OrderNo);
        }

        public static void TrackViewItem(ProductDetails product)
        {
            FirebaseAnalyticsEventTracker.TrackViewItem(product);
            AppCenterEventTracker.TrackViewItem(product.Code);
        }

        public static void TrackViewItemList(string category, string categoryId, IEnumerable<ProductListItemViewModel> products)
        {
            FirebaseAnalyticsEventTracker.TrackViewItemList(category, categoryId, products);
            AppCenterEventTracker.TrackViewItemList(category);
        }

        /// <summary>
        /// Reported to Firebase only; sku and its Color are dereferenced to pass Color.Value along,
        /// so neither may be null.
        /// </summary>
        public static void TrackAddToWishlist(string productCode, Sku sku)
        {
            FirebaseAnalyticsEventTracker.TrackAddToWishlist(productCode, sku, sku.Color.Value);
        }

        public static void TrackLogIn()
        {
            FirebaseAnalyticsEventTracker.TrackLogin();
            AppCenterEventTracker.TrackLogin();
        }

        public static void TrackSignUp()
        {
            FirebaseAnalyticsEventTracker.TrackSignup();
            AppCenterEventTracker.TrackSignup();
        }

        public static void TrackSearch(string searchTerm)
        {
            FirebaseAnalyticsEventTracker.TrackSearch(searchTerm);
            AppCenterEventTracker.TrackSearch(searchTerm);
        }
        
        public static void TrackViewSearchResults(string searchTerm, IEnumerable<ProductListItemViewModel> products)
        {
            FirebaseAnalyticsEventTracker.TrackViewSearchResults(searchTerm, products);
            AppCenterEventTracker.TrackViewSearchResults(searchTerm);
        }

        /// <summary>
        /// Like the wishlist event, a banner tap goes to Firebase only.
        /// </summary>
        public static void TrackBannerTapped(BannerItem banner)
        {
            FirebaseAnalyticsEventTracker.TrackBannerTapped(banner);
        }
    }
}
