/*
 * Shop API contract grouped into address book, checkout, account, shopping bag, catalog, wishlist,
 * saved payment, order, promotion, shipment and store calls. Most bag-changing calls take the bag
 * ID and return a Bag, so callers can take that result as the new bag state. Address, wishlist and
 * account calls are scoped by a customer ID or a User. Shipment calls also take a shipment ID,
 * since items can be moved between shipments in one bag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IOcapiShopApi
    {
        // Address Book
        Task<Address> AddAddress(Address address, string customerId);
        Task<IEnumerable<Address>> GetAddresses(string customerId);
        Task UpdateAddress(Address address, string customerId);
        Task DeleteAddress(string addressId, string customerId);
        // Checkout
        Task<IEnumerable<PaymentMethod>> GetPaymentMethods(string bagId);
        /// <summary>
        /// total is a decimal amount sent with the payment.
        /// </summary>
        Task<Bag> AddPayment(Payment payment, string bagId, decimal total);
        Task<Bag> AddBillingAddress(Address address, string bagId);
        Task<Bag> DeletePayment(Payment payment, string bagId);
		Task<Bag> UpdatePayment(Payment payment, string bagId);
        // Account
        Task<User> UpdateUser(User user);
        Task<User> RegisterUser(User newUser);
        Task<User> LogIn(string email, string password);
        /// <summary>
        /// migration is optional and false by default; the call returns a bool.
        /// </summary>
        Task<bool> ResetPassword(string email,  bool migration = false);
        Task SignOut(User user);
        // Shopping Bag
        Task<Bag> GetShoppingBag(User user = null);
        /// <summary>
        /// The item goes into the shipment named by shipmentId.
        /// </summary>
        Task<Bag> AddToShoppingBag(BagItem item,string bagId, string shipmentId);
        Task<Bag> RemoveFromShoppingBag(BagItem item, string bagId);
        Task<Bag> EditItem(BagItem item, string bagId);
        Task<Bag> AddCouponToBag(string couponCode, string bagId);
        /// <summary>
        /// Removal is by coupon ID, while adding is by coupon code.
        /// </summary>
        Task<Bag> RemoveCouponFromBag(string couponId, string bagId);
        Task<Bag> AddCustomerEmail(string email, string bagId);
        Task<Bag> ApplyRewards(string bagId);
        Task<Bag> RemoveRewards(string bagId);
        Task<Bag> SetPlatformType(string bagId, string phone);
        /// <summary>
        /// Of the Klarna calls, initializing and updating the session return the Bag, while
        /// AuthorizeKlarnaPayment returns no value.
        /// </summary>
        Task<Bag> InitializeKlarnaSession(Payment payment, string bagId);
        Task<Bag> UpdateKlarnaSession(string bagId);
        Task AuthorizeKlarnaPayment(Payment payment, string bagId);
        // Catalog
        Task<Category> GetCategory(string categoryId);
        Task<IEnumerable<Category>> GetRootCategories();
        Task<IEnumerable<Product>> GetProducts(BrowseGroupParameters parameters);
        /// <summary>
        /// Returns products and refinements together as one named tuple from a single parameter
        /// set.
        /// </summary>
        Task<(IEnumerable<Product> products, IEnumerable<Refinement> refinements)> GetProductsAndRefinements(BrowseGroupParameters parameters);
        Task<ProductDetails> GetProductDetails(string productCode);
        /// <summary>
        /// Batch overload taking several product codes at once.
        /// </summary>
        Task<IEnumerable<ProductDetails>> GetProductDetails(IEnumerable<string> productCodes);
        Task<EnsembleDetails> GetEnsembleDetails(string ensembleId);
        // Wishlist
        Task<Wishlist> GetWishlist(User user);
        /// <summary>
        /// Adding returns the new WishlistItem, the type RemoveItemFromWishlist takes.
        /// </summary>
        Task<WishlistItem> AddItemToWishlist(User user, string code,string wishlistId);
        Task RemoveItemFromWishlist(User user, WishlistItem item, string wishlistId);
        // Payment methods
        Task<Payment> AddPaymentMethod(Payment payment);
        /// <summary>
        /// Parameterless overload returning Payment values, unlike GetPaymentMethods(bagId), which
        /// returns PaymentMethod values for a bag.
        /// </summary>
        Task<IEnumerable<Payment>> GetPaymentMethods(); 
        Task DeletePaymentMethod(Payment payment);
        // Order
        Task<CheckoutOrder> PlaceOrder(string bagId, string ccv = null);
        /// <summary>
        /// Pays an existing CheckoutOrder with a payment and returns a CheckoutOrder.
        /// </summary>
        Task<CheckoutOrder> PayOrder(CheckoutOrder order, Payment payment);
        // Promotions
        Task<Promotion> GetPromotion(string promotionId);
        // Shipment & collect points methods
        Task<IEnumerable<ShippingMethod>> GetShippingMethods(string bagId, string shipmentId);
        Task<Bag> SetShippingMethod(ShippingMethod shippingMethod, string bagId, string shipmentId);
        Task<Bag> SetShippingAddress(Address address, string bagId, string shipmentId);
        /// <summary>
        /// shippingAddress is optional and null by default.
        /// </summary>
        Task<Bag> AddShipment(string shippingMethodId, string bagId, Address shippingAddress = null);
        Task<Bag> DeleteShipment(string shipmentId, string bagId);
        /// <summary>
        /// Moves a bag item into the shipment named by shipmentId and returns the bag.
        /// </summary>
        Task<Bag> MoveItem(BagItem item, string shipmentId, string bagId);
        // Stores
        Task<Store> GetStore(string storeId); 
        /// <summary>
        /// Takes no arguments, unlike UpdateUser and SignOut, which take a User.
        /// </summary>
        Task<User> GetCustomer();
    }
}
