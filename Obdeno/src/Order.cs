/*
 * Models a placed order and its lines. Order holds the order number, fulfillment status, totals,
 * date, items and shipping address. Each OrderProduct holds one SKU with its names, codes, Unit,
 * color, size, image, status, prices, discounts and TrackingNo.
 */
using System;
using System.Collections.Generic;
namespace Obdeno
{
    public class Order
    {
        public string CustomerOrderNumber { get; set; }
        public OrderStatus FulfillmentStatus { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal NetTotal { get; set; }
        public DateTime OrderDate { get; set; }
        public IEnumerable<OrderProduct> OrderItems { get; set; }
        public Address ShippingAddress { get; set; }
    }

    public class OrderProduct
    {
        public string SkuCode { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public int Unit { get; set; }
        public string Color { get; set; }
        public string Size { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Each line carries its own OrderStatus and TrackingNo, so a line can differ from the
        /// order's FulfillmentStatus and from the other lines.
        /// </summary>
        public OrderStatus Status { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitListPrice { get; set; }
        public decimal UnitItemDiscount { get; set; }
        public decimal UnitOrderDiscount { get; set; }
        public string TrackingNo { get; set; }
    }
}
