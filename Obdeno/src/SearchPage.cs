namespace Obdeno
{
    /// <summary>
    /// Product search (NavigationService.PresentSearchPage): a search entry over a product grid
    /// whose items provider is the SearchPageViewModel; a deep-link criteria is searched at once.
    /// </summary>
    public class SearchPage : BaseContentPage<SearchPageViewModel>
    {
        public SearchPage(string searchCriteria)
        {
            ViewModel = new SearchPageViewModel(searchCriteria);
        }
    }
}
