namespace Obdeno
{
    /// <summary>
    /// Category opened from the Home tab or a deep link (NavigationService.NavigateToCategory):
    /// its hero image and a row per sub-category (CategoryPageViewModel).
    /// </summary>
    public class CategoryPage : BaseContentPage<CategoryPageViewModel>
    {
        public CategoryPage(string categoryId)
        {
            ViewModel = new CategoryPageViewModel(categoryId);
        }
    }
}
