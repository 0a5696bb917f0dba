/*
 * Builds a parameter dictionary for each app event and passes it with a Firebase event name to
 * IFirebaseAnalytics.LogEvent; screen views go through SetScreenName instead. Cart, checkout and
 * purchase events share the Value helper, which adds the region's currency code, a value and an
 * items list. Items come either from a bag item, with an optional SKU for the variant, or from a
 * product list row. The analytics service and region manager are resolved from the container on
 * every call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Firebase Analytics events for AnalyticsTracker, named after the Firebase e-commerce events
    /// and sent through the registered IFirebaseAnalytics. Amounts go with the region's currency.
    /// </summary>
    public static class FirebaseAnalyticsEventTracker
    {
        private static IFirebaseAnalytics Analytics => AppContainer.Resolve<IFirebaseAnalytics>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public static void TrackScreenView(string screenName) => Analytics.SetScreenName(screenName);

        public static void TrackShare(string contentType, string contentId)
            => Log("share", new Dictionary<string, object> { ["content_type"] = contentType, ["item_id"] = contentId });

        public static void TrackViewCart(IEnumerable<BagItem> items, decimal total)
            => Log("view_cart", Value(total, items));

        /// <summary>
        /// The value is the line total: a price of 12.50 with quantity 2 gives 25.00. Removal is
        /// built the same way.
        /// </summary>
        public static void TrackAddToCart(BagItem item, Sku sku)
            => Log("add_to_cart", Value(item.Price * item.Quantity, new[] { Item(item, sku) }));

        public static void TrackRemoveFromCart(BagItem item, Sku sku)
            => Log("remove_from_cart", Value(item.Price * item.Quantity, new[] { Item(item, sku) }));

        public static void TrackAddShippingInfo(ShippingMethod shipping, IEnumerable<BagItem> items)
        {
            // The value is summed from the items rather than taken from a bag total: items of 10×1
            // and 5×3 give 25.
            var parameters = Value(items.Sum(i => i.Price * i.Quantity), items);
            parameters["shipping_tier"] = shipping.Id;
            Log("add_shipping_info", parameters);
        }

        public static void TrackAddPaymentInfo(Payment payment, decimal total, IEnumerable<BagItem> items)
        {
            var parameters = Value(total, items);
            parameters["payment_type"] = payment.PaymentMethodId;
            Log("add_payment_info", parameters);
        }

        public static void TrackBeginCheckout(decimal subtotal, DiscountCoupon coupon, IEnumerable<BagItem> items)
        {
            var parameters = Value(subtotal, items);
            // The coupon key is always present and holds null when no coupon is given.
            parameters["coupon"] = coupon?.Code;
            Log("begin_checkout", parameters);
        }

        public static void TrackPurchase(CheckoutOrder order, IEnumerable<BagItem> items)
        {
            // The order total is the value, with tax and shipping sent as separate keys beside it.
            var parameters = Value(order.Total, items);
            parameters["transaction_id"] = order.OrderNo;
            parameters["tax"] = order.TaxTotal;
            parameters["shipping"] = order.ShippingTotal;
            Log("purchase", parameters);
        }

        /// <summary>
        /// A viewed item carries no currency, value or price, only the product's code and name.
        /// </summary>
        public static void TrackViewItem(ProductDetails product)
            => Log("view_item", new Dictionary<string, object>
            {
                ["items"] = new[] { new Dictionary<string, object> { ["item_id"] = product.Code, ["item_name"] = product.Name } },
            });

        public static void TrackViewItemList(string category, string categoryId, IEnumerable<ProductListItemViewModel> products)
            => Log("view_item_list", new Dictionary<string, object>
            {
                ["item_list_id"] = categoryId,
                ["item_list_name"] = category,
                ["items"] = products.Select(Item).ToList(),
            });

        /// <summary>
        /// The value is one unit's SKU price, and the variant is the colour string passed in, not
        /// the SKU's colour.
        /// </summary>
        public static void TrackAddToWishlist(string productCode, Sku sku, string color)
            => Log("add_to_wishlist", new Dictionary<string, object>
            {
                ["currency"] = RegionMgr.CurrencyCode,
                ["value"] = sku.Price,
                ["items"] = new[] { new Dictionary<string, object> { ["item_id"] = productCode, ["item_variant"] = color, ["price"] = sku.Price } },
            });

        /// <summary>
        /// Login and sign-up are logged with an empty parameter set.
        /// </summary>
        public static void TrackLogin() => Log("login", new Dictionary<string, object>());

        public static void TrackSignup() => Log("sign_up", new Dictionary<string, object>());

        public static void TrackSearch(string searchTerm)
            => Log("search", new Dictionary<string, object> { ["search_term"] = searchTerm });

        public static void TrackViewSearchResults(string searchTerm, IEnumerable<ProductListItemViewModel> products)
            => Log("view_search_results", new Dictionary<string, object>
            {
                ["search_term"] = searchTerm,
                ["items"] = products.Select(Item).ToList(),
            });

        public static void TrackBannerTapped(BannerItem banner)
            => Log("select_promotion", new Dictionary<string, object> { ["promotion_name"] = banner.Name });

        private static void Log(string eventName, Dictionary<string, object> parameters) => Analytics.LogEvent(eventName, parameters);

        /// <summary>
        /// Bag items pass through Item with a null SKU, so their item_variant entries are null.
        /// </summary>
        private static Dictionary<string, object> Value(decimal value, IEnumerable<BagItem> items)
            => Value(value, items.Select(i => Item(i, null)));

        /// <summary>
        /// ToList materialises the items at call time, so the dictionary holds a list rather than a
        /// deferred query.
        /// </summary>
        private static Dictionary<string, object> Value(decimal value, IEnumerable<Dictionary<string, object>> items)
            => new Dictionary<string, object>
            {
                ["currency"] = RegionMgr.CurrencyCode,
                ["value"] = value,
                ["items"] = items.ToList(),
            };

        /// <summary>
        /// For bag items, item_id is the SKU code and the price is the unit price, with the
        /// quantity kept in its own key.
        /// </summary>
        private static Dictionary<string, object> Item(BagItem item, Sku sku)
            => new Dictionary<string, object>
            {
                ["item_id"] = item.SkuCode,
                ["item_name"] = item.ProductName,
                ["item_variant"] = sku?.Color?.Value,
                ["price"] = item.Price,
                ["quantity"] = item.Quantity,
            };

        /// <summary>
        /// List rows carry no variant or quantity.
        /// </summary>
        private static Dictionary<string, object> Item(ProductListItemViewModel product)
            => new Dictionary<string, object>
            {
                ["item_id"] = product.Code,
                ["item_name"] = product.Name,
                ["price"] = product.Price,
            };
    }
}
