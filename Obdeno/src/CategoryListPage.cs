namespace Obdeno
{
    /// <summary>
    /// Sub-categories of a parent category as a list (NavigationService.NavigateToCategoryList),
    /// bound to a CategoryPageViewModel.
    /// </summary>
    public class CategoryListPage : BaseContentPage<CategoryPageViewModel>
    {
        public CategoryListPage(string categoryId)
        {
            ViewModel = new CategoryPageViewModel(categoryId);
        }
    }
}
