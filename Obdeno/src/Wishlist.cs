using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// The customer's wishlist (a product list on the shop server).
    /// </summary>
    public class Wishlist
    {
        public string Id { get; set; }
        public List<WishlistItem> Items { get; set; }
    }
}
