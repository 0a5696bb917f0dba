/*
 * Loads a category's product list and lets the user narrow it with refinements. The first page
 * comes from a call that returns products together with the available refinements. These are
 * copied into _refine, with selections preset from _refineOptions, and if any is selected the page
 * is fetched again with the refinements applied. Later pages go straight through the base loader.
 * OpenRefine shows the refine page, stores the user's picks in _refineOptions and reloads, so
 * those picks take effect the next time a first page is fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    public class ShopCategoryPageViewModel : DynamicProductListPageViewModel
    {
        /// <summary>
        /// These are the refinements sent with each request through GetParameters; the list is
        /// replaced whenever a first page loads.
        /// </summary>
        List<Refinement> _refine = new List<Refinement>();
        /// <summary>
        /// Each pair holds a refinement title or key and the option chosen for it, and
        /// CopyRefinement matches against these pairs.
        /// </summary>
        List<(string, RefinementOption)> _refineOptions = new List<(string, RefinementOption)>();
        readonly string _categoryId;

        string _categoryName;
        string _selectedStyleName;
        ActionVisibilityState _filterActionState;
        bool _isRefineAvailable;

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName => "Product List Page";

        /// <summary>
        /// Can run only while _refine is non-null; a new Command is built on every read.
        /// </summary>
        public Command OpenRefineCommand => new Command(OpenRefine, () => _refine != null);

        public ShopCategoryPageViewModel(string categoryId, string categoryName = null)
        {
            _categoryName = categoryName;
            _categoryId = categoryId;
        }

        /// <summary>
        /// Passes a null name so that Initialize fetches the title from the category.
        /// </summary>
        public ShopCategoryPageViewModel(string categoryId, IEnumerable<(string, RefinementOption)> refine):this(categoryId, (string)null)
        {
            _refineOptions = refine.ToList();
        }

        public string SelectedStyleName
        {
            get => _selectedStyleName;
            set
            {
                SetProperty(ref _selectedStyleName, value);
            }
        }

        public bool IsRefineAvailable
        {
            get => _isRefineAvailable;
            set
            {
                SetProperty(ref _isRefineAvailable, value);
            }
        }

        public string Title
        {
            get => _categoryName;
            set
            {
                SetProperty(ref _categoryName, value);
            }
        }

        public ActionVisibilityState FilterActionState
        {
			get => _filterActionState;
            set
            {
                SetProperty(ref _filterActionState, value);
            }
		}

        protected override async Task Initialize()
        {
            try
            {
                // Title is null only when no category name was given, and only then is the
                // category fetched.
                if (Title == null)
                {
                    IsBusy = true;
                    var category = await CategoryManager.GetCategory(_categoryId);
                    Title = category.Name;
                }

                await base.Initialize();
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        protected override bool OnProductsLoading(int pageSize, int pageNumber)
        {
            // Always allows loading, whatever the page size and page number.
            return true;
        }

        protected override void OnProductsAdded()
        {
            // Drives the filter action's visibility from whether any products were loaded.
            FilterActionState = Products.Any() 
                ? ActionVisibilityState.HasResults
                : ActionVisibilityState.NoResults;

            AnalyticsTracker.TrackViewItemList(_categoryName, _categoryId, Products);
        }

        protected override BrowseGroupParameters GetParameters()
        {
            var parameters = base.GetParameters();
            parameters.Refine = _refine;
            parameters.CategoryId = _categoryId;
            return parameters;
        }

        protected override async Task<IEnumerable<Product>> GetProductPage(BrowseGroupParameters parameters)
        {
            if (parameters.PageNumber == 1)
            {
                var (products, refinements) = await ProductManager.GetProductsAndRefinements(parameters);

                SetupFilter(refinements);

                //If had a refinement set, reload with the selected refinement
                if (_refine.Any(r => r.SelectedIndex >= 0))
                {
                    // The parameters must be rebuilt because SetupFilter just replaced _refine,
                    // and the incoming parameters still reference the old list.
                    parameters = GetParameters();
                    return await base.GetProductPage(parameters);
                }

                // With no preselected refinement, the products from the combined call are returned
                // without a second request.
                return products;
            }

            return await base.GetProductPage(parameters);
        }

        private void SetupFilter(IEnumerable<Refinement> refinements)
        {
            try
            {
                // Refinements without options are dropped, and each kept refinement is copied with
                // its selection preset.
                _refine = refinements
                    .Where(r => r.Options != null && r.Options.Any())
                    .Select(CopyRefinement)
                    .ToList();

                OpenRefineCommand.ChangeCanExecute();

                IsRefineAvailable = _refine.Any();
            }
            catch (Exception e)
            {
                Logging.LogError(e);
                // On failure, _refine keeps whatever it held before and the refine entry point is
                // hidden.
                IsRefineAvailable = false;
            }
        }

        private Refinement CopyRefinement(Refinement refinement)
        {
            // Matches on the title, ignoring case under the current culture, or on the exact key.
            // When nothing matches, the default pair has a null title and no option is
            // preselected.
            var (title, opt) = _refineOptions.FirstOrDefault(ro => ro.Item1.Equals(refinement.Title, StringComparison.CurrentCultureIgnoreCase)
                                            || ro.Item1 == refinement.Key);

            // -1 means no option is selected.
            var refIndex = -1;

            if (!string.IsNullOrEmpty(title))
            {
                // Finds the first option whose text equals the stored choice, ignoring case; its
                // position becomes SelectedIndex.
                var passOpt = refinement.Options.FirstOrDefault(ro => ro.Text.Equals(opt.Text, StringComparison.CurrentCultureIgnoreCase));
                refIndex = refinement.Options.IndexOf(passOpt);
            }

            // Builds new Refinement and option objects, so selections made on the refine page
            // don't touch the refinements returned by ProductManager.
            return new Refinement
            {
                Key = refinement.Key,
                Title = refinement.Title,
                Type = refinement.Type,
                Options = refinement.Options.Select(o => new RefinementOption
                {
                    Text = o.Text,
                    Value = o.Value
                }).ToList(),
                SelectedIndex = refIndex
            };
        }

        private async void OpenRefine()
        {
            try
            {
                // open refinement page to get refinements selected by the user
                _refineOptions = (await NavService.PresentRefinePage(_refine)).ToList();

                // Pops the refine page before reloading the products.
                await NavService.PopPageAsync();

                ReloadProducts();
            }
            catch (Exception e)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }
    }
}
