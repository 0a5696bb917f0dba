/*
 * Defines discounts that are told apart by different fields. The base Discount, and the shipping
 * and promotion kinds that inherit from it, compare by Name. Gift card discounts compare by
 * CardNumber and coupon discounts by Code. Each overrides Equals and GetHashCode, so sets and
 * Contains checks use those fields.
 */
using System.Collections.Generic;
using Autofac;
namespace Obdeno
{
    public class Discount
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public bool IsApplied { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The cast throws when obj is another type and null obj throws too; Equals and the hash use
        /// only Name.
        /// </summary>
        public override bool Equals(object obj) => Name == ((Discount)obj).Name;

        public override int GetHashCode()
        {
            var hashCode = 1122079857;
            // A null Name hashes to 0 through the default comparer instead of throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            return hashCode;
        }
    }

    public class DiscountGiftCard : Discount
    {
        public GiftCard GiftCard { get; set; }
        /// <summary>
        /// This reads through GiftCard, so GiftCard must be set before CardNumber, Equals or
        /// GetHashCode are used.
        /// </summary>
        public string CardNumber => GiftCard.CardNumber;

        /// <summary>
        /// Unlike the base Equals, this type test returns false for a null obj or another type
        /// instead of throwing.
        /// </summary>
        public override bool Equals(object obj) => obj is DiscountGiftCard discount && CardNumber == discount.CardNumber;

        public override int GetHashCode()
        {
            var hashCode = -639405324;
            // Starts from the base hash of Name, then mixes in CardNumber.
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CardNumber);
            return hashCode;
        }
    }

    public class DiscountCoupon : Discount
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string PromotionId { get; set; }

        /// <summary>
        /// Two coupons with the same Code are equal whatever their Id, Name or PromotionId.
        /// </summary>
        public override bool Equals(object obj) => obj is DiscountCoupon coupon && Code == coupon.Code;

        public override int GetHashCode()
        {
            var hashCode = -1634759766;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
            return hashCode;
        }
    }

    /// <summary>
    /// Adds only a PromotionId and keeps the Name-based equality of the base class.
    /// </summary>
    public class DiscountShipping : Discount
    {
        public string PromotionId { get; set; }
    }

    /// <summary>
    /// Adds only an Id; equality still comes from Name alone.
    /// </summary>
    public class DiscountPromotion : Discount
    {
        public string Id { get; set; }
    }
}
