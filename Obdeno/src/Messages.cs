/*
 * String keys for app-wide messages about the bag, inbox, wishlist, location, language, config,
 * local authentication, loyalty joining, discounts and payment. Publishers and subscribers must
 * use the same string, so referencing these constants keeps both sides in step. Most values repeat
 * their constant name, but LOCATION_CHANGED holds POSTAL_CODE_CHANGED, so code matching the raw
 * text must use that value.
 */
namespace Obdeno
{
    public static class Messages
    {
        public const string BAG_CHANGED_EVENT = "BAG_CHANGED_EVENT";
        public const string BAG_MERGED_EVENT = "BAG_MERGED_EVENT";
        public const string EVENT_INBOX = "EVENT_INBOX";
		public const string INBOX_MESSAGES_BADGE_UPDATED = "INBOX_MESSAGES_BADGE_UPDATED";
		public const string WISHLIST_PRODUCT_ADDED = "WISHLIST_PRODUCT_ADDED";
		public const string WISHLIST_PRODUCT_REMOVED = "WISHLIST_PRODUCT_REMOVED";
		public const string WISHLIST_CLEARED = "WISHLIST_CLEARED";
		public const string LOCATION_PERMISSION_CHANGED = "LOCATION_PERMISSION_CHANGED";
		public const string LANGUAGE_CHANGED = "LANGUAGE_CHANGED";
		public const string LOCATION_CHANGED = "POSTAL_CODE_CHANGED";
        public const string CONFIG_FETCHED = "CONFIG_FETCHED";
        /// <summary>
        /// BEGIN and END pairs exist for local authentication and loyalty joining; START and FINISH
        /// pairs exist for payment method selection and order payment.
        /// </summary>
        public const string BEGIN_LOCAL_AUTH = "BEGIN_LOCAL_AUTH";
        public const string END_LOCAL_AUTH = "END_LOCAL_AUTH";
        public const string BEGIN_JOIN_LOYALTY = "BEGIN_JOIN_LOYALTY";
        public const string END_JOIN_LOYALTY = "END_JOIN_LOYALTY";
        public const string DISCOUNT_APPLIED = "DISCOUNT_APPLIED";
        public const string DISCOUNT_REMOVED = "DISCOUNT_REMOVED";
        public const string PAYMENT_METHOD_SELECTED_START = "PAYMENT_METHOD_SELECTED_START";
        public const string PAYMENT_METHOD_SELECTED_FINISH = "PAYMENT_METHOD_SELECTED_FINISH";
        public const string PAY_ORDER_START = "PAY_ORDER_START";
        public const string PAY_ORDER_FINISH = "PAY_ORDER_FINISH";
    }
}
