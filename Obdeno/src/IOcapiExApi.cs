/*
 * Extended calls: assign a virtual loyalty card, check registration by email, read a gift card
 * balance as a decimal from card and PIN, list stores or stock for a product, and look up a
 * product code from a UPC barcode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IOcapiExApi
    {
        Task<LoyaltyData> AssignVirtualCard(User user);
        Task<Registered> IsRegisteredUser(string email);
        Task<decimal> GetGiftCardBalance(string cardNumber, string pinNumber);
		Task<IEnumerable<Store>> GetStores(string skuCode);		
        Task<Store> GetStoreStock(string storeId, string productId);
        Task<string> UpcProductCodeSearch(string upcBarcode);
    }
}
