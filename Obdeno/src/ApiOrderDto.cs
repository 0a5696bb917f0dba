using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Mobile API order of the order history.
    /// </summary>
    public class ApiOrderDto
    {
        public OrderSummaryDto Summary { get; set; }
        public string OrderDate { get; set; }
        public IEnumerable<ApiOrderItemDto> OrderItems { get; set; }
        public ShippingInfoDto ShippingInfo { get; set; }
        public string CustomerOrderNumber { get; set; }

        /// <summary>
        /// Totals and fulfillment status of the order.
        /// </summary>
        public class OrderSummaryDto
        {
            public decimal? ShippingTotal { get; set; }
            public decimal? TotalAmount { get; set; }
            public string FulfillmentStatus { get; set; }
            public decimal? TaxTotal { get; set; }
        }

        /// <summary>
        /// Name and address the order ships to.
        /// </summary>
        public class ShippingInfoDto
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string AddressLine1 { get; set; }
            public string AddressLine2 { get; set; }
            public string City { get; set; }
            public string StateProvince { get; set; }
            public string PostalCode { get; set; }
        }
    }
}
