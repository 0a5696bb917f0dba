/*
 * Describes one loyalty offer: its Position, display text, links, PosCode and EcomCode, InStore
 * and Online flags, required MembershipLevel and expiry flag.
 */
namespace Obdeno
{
    public class LoyaltyOffer
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string CouponImage { get; set; }
        public OfferType TypeOfOffer { get; set; }
        public bool InStore { get; set; }
        public bool Online { get; set; }
        public string LandingPageText { get; set; }
        public string Description { get; set; }
        public string DeepLink { get; set; }
        public int MembershipLevel { get; set; }
        public string PosCode { get; set; }
        public string EcomCode { get; set; }
        public bool IsExpired { get; set; }
        /// <summary>
        /// The enum is nested, so code elsewhere names it LoyaltyOffer.OfferType. An unset
        /// TypeOfOffer reads as Benefit, the zero value.
        /// </summary>
        public enum OfferType { Benefit, Promo, Coupon, Discount }
    }
}
