/*
 * Loads one category by id and turns its sub-categories into row view models, along with its title
 * and hero image. IsBusy is set from construction until the single load in Initialize ends,
 * whether the load succeeds or fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// A catalogue category's sub-categories as rows (CategoryPage and CategoryListPage). A
    /// category without sub-categories is listed as its own single row, which opens its products.
    /// </summary>
    public class CategoryPageViewModel : PageViewModel
    {
        private readonly string _categoryId;
        private string _title;
        private string _heroImageUrl;
        private IEnumerable<CategoryItemViewModel> _categories;

        public CategoryPageViewModel(string categoryId)
        {
            _categoryId = categoryId;
            // Set before Initialize runs, so the page shows as busy from the moment it is created.
            IsBusy = true;
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string HeroImageUrl
        {
            get => _heroImageUrl;
            set => SetProperty(ref _heroImageUrl, value);
        }

        public IEnumerable<CategoryItemViewModel> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        protected override async Task Initialize()
        {
            try
            {
                var category = await CategoryManager.GetCategory(_categoryId);
                Title = category.Name;
                HeroImageUrl = category.HeroImageUrl;
                // Only a null SubCategories falls back to the category itself as the single row.
                // An empty list gives no rows at all.
                Categories = (category.SubCategories ?? new[] { category }).Select(c => new CategoryItemViewModel(c)).ToList();
            }
            finally
            {
                // Runs even when GetCategory throws. The exception still propagates after IsBusy
                // is cleared.
                IsBusy = false;
            }
        }
    }
}
