using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Catalogue categories.
    /// </summary>
    public static class CategoryManager
    {
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        /// <summary>
        /// The category with its subcategories.
        /// </summary>
        public static async Task<Category> GetCategory(string categoryId)
        {
            return await OcapiApi.GetCategory(categoryId);
        }
    }
}
