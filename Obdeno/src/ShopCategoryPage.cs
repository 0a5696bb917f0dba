using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Product grid of one category (ShopCategoryPageViewModel as the ProductsListView's items
    /// provider), with the filter and sort button; the refinement tuples, when given, are
    /// preselected on the first load.
    /// </summary>
    public class ShopCategoryPage : BaseContentPage<ShopCategoryPageViewModel>
    {
        public ShopCategoryPage(string categoryId, string categoryName)
        {
            ViewModel = new ShopCategoryPageViewModel(categoryId, categoryName);
        }

        public ShopCategoryPage(string categoryId, IEnumerable<(string, RefinementOption)> refine)
        {
            ViewModel = new ShopCategoryPageViewModel(categoryId, refine);
        }
    }
}
