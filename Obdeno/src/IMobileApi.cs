/*
 * Fetches transactions between a start and end date, a loyalty customer by email, and orders.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IMobileApi
    {
        Task<IEnumerable<Transaction>> GetTransactionHistory(DateTime startDate, DateTime endDate);
        Task<LoyaltyCustomer> RetrieveCustomerFromEmail(string email);
        Task<IEnumerable<Order>> LoadOrders();
    }
}
