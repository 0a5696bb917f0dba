/*
 * Each public method maps one app action to a fixed event name and, where needed, one property
 * under a fixed key. Both Track overloads send through an IAppCenterAnalytics resolved from the
 * container. Initialize is forwarded to that instance in the same way.
 */
using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// App Center events for AnalyticsTracker, sent through the registered IAppCenterAnalytics.
    /// Initialize must run first.
    /// </summary>
    public static class AppCenterEventTracker
    {
        /// <summary>
        /// Resolved on every access rather than stored, so each event goes to whatever
        /// implementation is registered at the time of the call.
        /// </summary>
        private static IAppCenterAnalytics Analytics => AppContainer.Resolve<IAppCenterAnalytics>();

        public static void Initialize() => Analytics.Initialize();

        public static void TrackScreenView(string screenName) => Track("Screen View", "Screen", screenName);

        public static void TrackShared(string contentType) => Track("Share", "Content Type", contentType);

        public static void TrackViewBag() => Track("View Bag");

        public static void TrackAddToBag(string skuCode) => Track("Add To Bag", "Sku", skuCode);

        public static void TrackRemoveFromBag(string skuCode) => Track("Remove From Bag", "Sku", skuCode);

        public static void TrackAddShippingInfo(string shippingMethodId) => Track("Add Shipping Info", "Shipping Method", shippingMethodId);

        public static void TrackAddPaymentInfo(string paymentMethodId) => Track("Add Payment Info", "Payment Method", paymentMethodId);

        public static void TrackBeginCheckout() => Track("Begin Checkout");

        public static void TrackPurchase(string orderNo) => Track("Purchase", "Order", orderNo);

        public static void TrackViewItem(string productCode) => Track("View Item", "Product", productCode);

        public static void TrackViewItemList(string category) => Track("View Item List", "Category", category);

        public static void TrackLogin() => Track("Login");

        public static void TrackSignup() => Track("Sign Up");

        public static void TrackSearch(string searchTerm) => Track("Search", "Search Term", searchTerm);

        public static void TrackViewSearchResults(string searchTerm) => Track("View Search Results", "Search Term", searchTerm);

        private static void Track(string name) => Analytics.TrackEvent(name);

        /// <summary>
        /// Builds a one-entry dictionary per event. For example, TrackAddToBag("123") sends "Add To
        /// Bag" with { "Sku": "123" }. A null value is stored as is, because Dictionary accepts
        /// null values.
        /// </summary>
        private static void Track(string name, string key, string value)
            => Analytics.TrackEvent(name, new Dictionary<string, string> { [key] = value });
    }
}
