using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Catalogue reads: product search, product details, related products and outfits, and
    /// back-in-stock requests.
    /// </summary>
    public static class ProductManager
    {
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private static IOcapiDataApi DataApi => AppContainer.Resolve<IOcapiDataApi>();
        private static IRecommendationApi RecommendationApi => AppContainer.Resolve<IRecommendationApi>();

        /// <summary>
        /// The code may be a product, colour group or SKU code. An unknown code throws
        /// ProductNotFoundException.
        /// </summary>
        public static async Task<ProductDetails> GetProductDetails(string code)
        {
            return await OcapiApi.GetProductDetails(code);
        }

        public static async Task<IEnumerable<Product>> GetProducts(BrowseGroupParameters parameters)
        {
            return await OcapiApi.GetProducts(parameters);
        }

        public static async Task<(IEnumerable<Product> products, IEnumerable<Refinement> refinements)> GetProductsAndRefinements(BrowseGroupParameters parameters)
        {
            return await OcapiApi.GetProductsAndRefinements(parameters);
        }

        /// <summary>
        /// Details of the products recommended for this one; empty when there are none.
        /// </summary>
        public static async Task<IEnumerable<ProductDetails>> GetRelatedProducts(ProductDetails productDetails)
        {
            var codes = (await RecommendationApi.GetRelatedProductCodes(productDetails.Code)).ToList();
            if (!codes.Any())
            {
                return Enumerable.Empty<ProductDetails>();
            }

            return await OcapiApi.GetProductDetails(codes);
        }

        /// <summary>
        /// Outfits containing the product, oldest first.
        /// </summary>
        public static async Task<IEnumerable<ProductEnsemble>> GetEnsembles(string productCode)
        {
            return (await DataApi.GetProductSets(productCode)).OrderBy(e => e.DateCreated).ToList();
        }

        public static async Task AddNotifyMeRequest(string email, string code)
        {
            await DataApi.AddNotifyMeRequests(email, code);
        }
    }
}
