/*
 * Holds shipping data. ShippingItem ties a name and shipping discounts to a shipment id.
 * ShippingMethod describes a delivery option with its rate, expected date, pickup flags and
 * collect point. ShippingDiscount holds a single total.
 */
using System;
using System.Collections.Generic;
namespace Obdeno
{
    public class ShippingDiscount
    {
        public decimal DiscountTotal { get; set; }
    }

    public class ShippingItem
    {
        public string ShipmentId { get; set; }
        public string Name { get; set; }
        public List<DiscountShipping> Discounts { get; set; }
    }

    public class ShippingMethod
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime ExpectedDelivery { get; set; }
        public decimal Rate { get; set; }
        public bool IsDefault { get; set; }
        public bool IsStorePickup { get; set; }
        /// <summary>
        /// Id must be non-null. The match ignores case, so "PUDO" also counts; this is separate
        /// from the stored IsStorePickup flag.
        /// </summary>
        public bool IsLocalPickup => Id.Equals("pudo", StringComparison.InvariantCultureIgnoreCase);
        public CollectPoint CollectPoint { get; set; }
        /// <summary>
        /// True for either of two ids, compared ignoring case; Id must be non-null.
        /// </summary>
        public bool IsExpedited => (Id.Equals("UPES", StringComparison.InvariantCultureIgnoreCase) || Id.Equals("UPEN", StringComparison.InvariantCultureIgnoreCase));
    }
}
