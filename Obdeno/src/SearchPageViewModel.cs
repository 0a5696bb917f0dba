using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Product search (SearchPage): the grid holds the hits for SearchCriteria (the q= of the
    /// product search); nothing is fetched while it is empty. Each search and each page of
    /// results is reported to analytics.
    /// </summary>
    public class SearchPageViewModel : DynamicProductListPageViewModel
    {
        private string _searchCriteria;

        public SearchPageViewModel(string searchCriteria)
        {
            _searchCriteria = searchCriteria;
        }

        public string SearchCriteria
        {
            get => _searchCriteria;
            set => SetProperty(ref _searchCriteria, value);
        }

        public ICommand SearchCommand => new Command(Search);

        protected override async Task Initialize()
        {
            if (!string.IsNullOrWhiteSpace(SearchCriteria))
                AnalyticsTracker.TrackSearch(SearchCriteria);

            await base.Initialize();
        }

        protected override bool OnProductsLoading(int pageSize, int pageNumber)
        {
            return !string.IsNullOrWhiteSpace(SearchCriteria);
        }

        protected override void OnProductsAdded()
        {
            AnalyticsTracker.TrackViewSearchResults(SearchCriteria, Products);
        }

        protected override BrowseGroupParameters GetParameters()
        {
            var parameters = base.GetParameters();
            parameters.SearchCriteria = SearchCriteria;
            return parameters;
        }

        private void Search()
        {
            if (string.IsNullOrWhiteSpace(SearchCriteria))
                return;

            AnalyticsTracker.TrackSearch(SearchCriteria);
            ReloadProducts();
        }
    }
}
