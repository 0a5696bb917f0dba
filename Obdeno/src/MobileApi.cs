/*
 * Reads loyalty transactions, loyalty customer data and order history from a storefront API and
 * maps the responses into app models. Every call goes through ExecuteApiRequest, which builds the
 * storefront base URL, adds auth and subscription-key headers, and turns an unsuccessful response
 * into an ApiException. LoadOrders pages through order history 100 at a time. Each item passes
 * through shared status and quantity helpers, so item units and the order subtotal agree.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdeno
{
    public class MobileApi : OcapiApiBase, IMobileApi
    {
        public async Task<IEnumerable<Transaction>> GetTransactionHistory(DateTime startDate, DateTime endDate)
        {
            // Dates use the invariant short date format (MM/dd/yyyy) whatever the app's culture.
            var resource = "loyalty/transactionHistory?startDate=" + startDate.ToString("d", CultureInfo.InvariantCulture) + "&endDate=" + endDate.ToString("d", CultureInfo.InvariantCulture) + "&currencyCode=USD";

            var dtoList = await ExecuteApiRequest<IEnumerable<OcapiTransactionDto>>(resource);

            // Only the total is carried over, cast to float.
            return dtoList.Select(t => new Transaction
            {
                TransactionTotal = (float)t.TransactionTotal
            });
        }

        public async Task<LoyaltyCustomer> RetrieveCustomerFromEmail(string email)
        {
            var resource = "loyalty/customer";

            // Only ApiException is caught: an unsuccessful response is logged and yields null,
            // while other exceptions reach the caller.
            try
            {
                var res = await ExecuteApiRequest<OcapiLoyaltyCustomerDto>(resource);

                var customer = res?.Customer;

                // A date that fails to parse becomes default(DateTime) instead of failing the
                // whole customer.
                return customer != null
                    ? new LoyaltyCustomer
                    {
                        SignupDate = DateTime.TryParse(customer.SignupDate, out var signUpDate) ? signUpDate : default(DateTime),
                        BirthDate = DateTime.TryParse(customer.BirthDate, out var birthDate) ? birthDate : default(DateTime)
                    }
                    : null;
            }
            catch (ApiException ex)
            {
                Logging.LogError("error getting Customer Info", ex);
            }

            return null;
        }

        public async Task<IEnumerable<Order>> LoadOrders()
        {
            var orders = new List<Order>();

            var count = 0;
            var page = 0;
            // Requests pages 0, 1, 2 and onward, continuing only while a page reports exactly 100
            // orders; a page of 37 orders, an empty page or a null response ends the loop.
            do
            {
                // Reset before each request, so a null or empty page leaves 0 and stops the loop
                // instead of repeating the previous count.
                count = 0;
                var dto = await ExecuteOrdersRequest(page++);

                if (dto?.Items != null && dto.Count > 0)
                {
                    orders.AddRange(dto.Items.Select(o => GetOrderFromDto(o)));
                    count = dto.Count;
                }
            } while (count == 100);

            return orders;
        }

        private async Task<ApiOrdersDto> ExecuteOrdersRequest(int offset)
        {
            var end = DateTime.Today.AddDays(1); // pull down today's orders
            var start = end.AddYears(-10);
            // The window runs ten years back from tomorrow, and the page number from LoadOrders is
            // passed as offset alongside first=100.
            var resource = $"order/history?startDate={start.ToString("d", CultureInfo.InvariantCulture)}&endDate={end.ToString("d", CultureInfo.InvariantCulture)}&first=100&offset={offset}&expand=all";
            return await ExecuteApiRequest<ApiOrdersDto>(resource);
        }

        private Order GetOrderFromDto(ApiOrderDto dto)
        {
            // SubTotal is recomputed from the items using the status-based quantity, so a Shipped
            // item with UnitShipped 2 at UnitPrice 10 adds 20, and no items gives zero. A missing
            // summary or shipping info leaves the totals at zero and the address fields null.
            return new Order
            {
                CustomerOrderNumber = dto.CustomerOrderNumber,
                FulfillmentStatus = GetOrderStatus(dto.Summary?.FulfillmentStatus),
                SubTotal = dto.OrderItems?.Sum(oi => oi.UnitPrice * GetOrderItemQuantity(oi)) ?? decimal.Zero,
                TaxTotal = dto.Summary?.TaxTotal ?? decimal.Zero,
                ShippingTotal = dto.Summary?.ShippingTotal ?? decimal.Zero,
                NetTotal = dto.Summary?.TotalAmount ?? decimal.Zero,
                OrderDate = DateTime.TryParse(dto.OrderDate, out var orderDate) ? orderDate : default(DateTime),
                OrderItems = dto.OrderItems?.Select(oi => GetOrderProductFromDto(oi))?.ToList() ?? Enumerable.Empty<OrderProduct>(),
                ShippingAddress = new Address
                {
                    FirstName = dto.ShippingInfo?.FirstName,
                    LastName = dto.ShippingInfo?.LastName,
                    StreetAddress = dto.ShippingInfo?.AddressLine1,
                    AptSuite = dto.ShippingInfo?.AddressLine2,
                    City = dto.ShippingInfo?.City,
                    StateProvince = dto.ShippingInfo?.StateProvince,
                    PostalCode = dto.ShippingInfo?.PostalCode
                }
            };
        }

        private OrderStatus GetOrderStatus(string fulfillmentStatus)
        {
            // Status strings match case-sensitively: Fulfilled and Shipped both map to SHIPPED,
            // and any unlisted value, including null, maps to CANCELING.
            switch (fulfillmentStatus)
            {
                case "Fulfilled":
                case "Shipped":
                    return new OrderStatus(OrderStatusEnum.SHIPPED);
                case "Cancelled":
                    return new OrderStatus(OrderStatusEnum.CANCELED);
                case "Pending":
                    return new OrderStatus(OrderStatusEnum.PENDING);
                default:
                    return new OrderStatus(OrderStatusEnum.CANCELING);
            }
        }

        private OrderProduct GetOrderProductFromDto(ApiOrderItemDto orderItemDto)
        {
            // A missing Sku leaves the product fields null, and only the first package's tracking
            // number is kept.
            return new OrderProduct
            {
                SkuCode = orderItemDto.Sku?.Id,
                ProductName = orderItemDto.Sku?.ProductName,
                ProductCode = orderItemDto.Sku?.ProductCode,
                Color = orderItemDto.Sku?.Color?.Name,
                Size = orderItemDto.Sku?.Size?.Name,
                Status = GetOrderStatus(orderItemDto.Status),
                Unit = GetOrderItemQuantity(orderItemDto),
                UnitListPrice = orderItemDto.UnitListPrice,
                UnitPrice = orderItemDto.UnitPrice,
                UnitItemDiscount = orderItemDto.UnitItemDiscount,
                UnitOrderDiscount = orderItemDto.UnitOrderDiscount,
                TrackingNo = orderItemDto.Packages?.FirstOrDefault()?.TrackingNo
            };
        }

        /// <summary>
        /// Chooses which unit counter applies to the item's status. Pending and any unrecognized
        /// status count as one unit, so a Pending item priced 5 adds 5 to SubTotal.
        /// </summary>
        private int GetOrderItemQuantity(ApiOrderItemDto orderItemDto)
        {
            if (orderItemDto.Status == "Shipped") return orderItemDto.UnitShipped;
            if (orderItemDto.Status == "Pending") return 1;
            if (orderItemDto.Status == "Cancelled") return orderItemDto.UnitCanceled;
            if (orderItemDto.Status == "PickDecline") return orderItemDto.UnitRejected;
            return 1;
        }

        private async Task<T> ExecuteApiRequest<T>(string resource, object body = null, HttpMethod method = null) where T : class
        {
            // The storefront segment comes from variable configuration, unlike the fixed base URL,
            // and the trailing slash separates it from the relative resource.
            var storeFrontBase = StaticConfigurationManager.GetStaticValue("api_2_baseurl") + StaticConfigurationManager.GetVariableValue("storefront") + "/";
            var headers = await GetAuthHeaders();
            // A subscription-key header is added on top of the auth headers for every request.
            headers.Add(StaticConfigurationManager.GetStaticValue("obdeno_subscription_key_key"), StaticConfigurationManager.GetStaticValue("obdeno_subscription_key"));
            var response = await HttpHelper.ExecuteRequest<OcapiApiResponse<T>>(storeFrontBase, resource, method, body, headers, new ObdenoResponseHandler());

            // A null response is not treated as a failure; it falls through and the method returns
            // null.
            if (response != null && !response.Success)
            {
                // The first status item's message becomes the exception text, with Failed used
                // when it is missing or blank.
                var message = response?.StatusItems?.FirstOrDefault()?.Message;
                if (string.IsNullOrWhiteSpace(message)) message = "Failed";
                throw new ApiException(message);
            }

            return response?.Result;
        }
    }
}
