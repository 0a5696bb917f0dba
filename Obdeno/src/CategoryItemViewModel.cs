/*
 * Wraps one category for a bound list item. Name comes from the wrapped category, and a tap
 * navigates by the category's Id: a parent category opens the category list, and any other type
 * opens the shop category page.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class CategoryItemViewModel : ViewModelBase
    {
        private readonly Category _category;

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public CategoryItemViewModel(Category category)
        {
            _category = category;
        }

        public string Name => _category.Name;

        /// <summary>
        /// Each read of TapCommand builds a new Command, and every one of them runs the same Tap
        /// method.
        /// </summary>
        public ICommand TapCommand => new Command(Tap);

        private async void Tap()
        {
            // Only a parent category opens the category list; a leaf goes to the shop category
            // page.
            if (_category.Type == Category.CategoryType.PARENT)
                await NavService.NavigateToCategoryList(_category.Id);
            else
                await NavService.NavigateToShopCategory(_category.Id, true, false);
        }
    }
}
