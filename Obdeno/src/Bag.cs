/*
 * Holds a shopping bag as data: totals, rewards discount, billing and contact details, a payment
 * session, and lists of items, shipments, shipping items, payments, coupons, promotions and
 * GWPLineItem entries that each list GWPChoiceItems ids.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
namespace Obdeno
{
    public class Bag
    {
        public string BagId { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal SalesTax { get; set; }
        public Discount Rewards { get; set; }
        public Address BillingAddress { get; set; }
        public string CustomerEmail { get; set; }
        public string PhoneNumber { get; set; }
        public KlarnaSession KlarnaSession { get; set; }
        public string PlatformType { get; set; }
        /// <summary>
        /// The collections start empty rather than null, so callers can enumerate or add to them on
        /// a fresh bag.
        /// </summary>
        public List<BagItem> Items { get; set; } = new List<BagItem>();
        public List<Shipment> Shipments { get; set; } = new List<Shipment>();
        public List<ShippingItem> ShippingItems { get; set; } = new List<ShippingItem>();
        public List<Payment> Payments { get; set; } = new List<Payment>();
        public List<DiscountCoupon> Coupons { get; set; } = new List<DiscountCoupon>();
        public List<DiscountPromotion> Promotions { get; set; } = new List<DiscountPromotion>();
        public IEnumerable<GWPLineItem> GWPLineItems { get; set; } = Enumerable.Empty<GWPLineItem>();
        public bool IsEmpty => !Items.Any();
        /// <summary>
        /// The IsEmpty guard is needed because All returns true on an empty list. An item with a
        /// null Store or an empty Store.Id makes the whole bag false.
        /// </summary>
        public bool IsBopisBag => !IsEmpty && Items.All(i => !string.IsNullOrEmpty(i.Store?.Id));
    }

    public class GWPLineItem
    {
        public string Id { get; set; }
        public IEnumerable<string> GWPChoiceItems { get; set; }
    }
}
