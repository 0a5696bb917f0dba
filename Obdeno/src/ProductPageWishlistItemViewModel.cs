using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Product page opened from the wishlist. The wishlist page listens to ItemSkuChanged and
    /// swaps the saved entry for the SKU the shopper picks here. An entry saved from a product
    /// grid holds the product code rather than a SKU code; the page then opens on the product's
    /// default SKU instead of showing the product as unavailable.
    /// </summary>
    public class ProductPageWishlistItemViewModel : ProductPageViewModel
    {
        public ProductPageWishlistItemViewModel(ProductDetails productDetails, string skuCode)
            : base(productDetails, GetSkuCode(productDetails, skuCode))
        {
        }

        protected override string ScreenName => "Wishlist Product Details Page";

        private static string GetSkuCode(ProductDetails productDetails, string code)
        {
            return productDetails.Skus?.Any(s => s.Code == code) == true
                ? code
                : productDetails.GetDefaultSku()?.Code ?? code;
        }
    }
}
