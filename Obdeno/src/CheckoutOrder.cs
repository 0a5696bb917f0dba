/*
 * Carries the outcome of placing an order: its totals, dates, payments, items, shipping address
 * and applied discounts, plus any errors, each a CheckoutError pairing an Error value with a
 * Message.
 */
using System;
using System.Collections.Generic;
namespace Obdeno
{
    public class CheckoutOrder
    {
        public string OrderNo { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public DateTime DeliveryBy { get; set; }
        /// <summary>
        /// These collections have no initialiser, so they stay null until they are assigned.
        /// </summary>
        public IEnumerable<Payment> OrderPayments { get; set; }
        public int ProductCount { get; set; }
        public bool IsBopis { get; set; }
        public DateTime CreationDate { get; set; }
        public IEnumerable<OrderProduct> OrderItems { get; set; }
        public Address ShippingAddress { get; set; }
        public IEnumerable<Discount> OrderDiscounts { get; set; }
        public IEnumerable<CheckoutError> Errors { get; set; }
    }

    public class CheckoutError
    {
        public string Error { get; set; }
        public string Message { get; set; }
    }
}
