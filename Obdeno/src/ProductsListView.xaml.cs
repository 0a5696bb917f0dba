/*
 * Shows products from a bindable items provider as a paged list that fetches more pages as the
 * user scrolls, and lets each product be added to or removed from a wishlist. Setting
 * ItemsProvider subscribes to its events and requests page 0. LoadItems sets IsLoading and asks
 * the provider for a page, and the provider's ItemsLoaded event appends that page to Items.
 * Loading ends when the grid raises its own ItemsLoaded, or at once for an empty or failed page,
 * and page requests made while IsLoading is true are dropped. A provider reload clears Items and
 * starts again from page 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsListView : ContentView
    {
        #region Fields
        /// <summary>
        /// Number of items requested per page; also the threshold for spotting the last page and
        /// the divisor for working out the next page number.
        /// </summary>
        public static readonly BindableProperty PageSizeProperty = BindableProperty.Create(nameof(PageSize), typeof(int), typeof(ProductsListView), defaultValue: 12, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Changing the provider moves the event subscriptions from the old provider to the new one
        /// and loads the first page.
        /// </summary>
        public static readonly BindableProperty ItemsProviderProperty = BindableProperty.Create(nameof(ItemsProvider), typeof(IItemsProvider<ProductListItemViewModel>), typeof(ProductsListView), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => ((ProductsListView)bindable).OnItemsProviderChanged((IItemsProvider<ProductListItemViewModel>)oldValue));

        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(Command<ProductListItemViewModel>), typeof(ProductsListView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource, so the view pushes its loading state out to the bound source rather than
        /// reading it.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(ProductsListView), defaultValue: false, defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty IsWishlistEnabledProperty = BindableProperty.Create(nameof(IsWishlistEnabled), typeof(bool), typeof(ProductsListView), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsNameVisibleProperty = BindableProperty.Create(nameof(IsNameVisible), typeof(bool), typeof(ProductsListView), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ConfirmRemoveFromWishlistProperty = BindableProperty.Create(nameof(ConfirmRemoveFromWishlist), typeof(bool), typeof(ProductsListView), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Turned off while a reload runs, so scroll events cannot request pages of the list being
        /// rebuilt.
        /// </summary>
        private bool _isLoadOnScrollEnabled = true;
        /// <summary>
        /// Set once a page comes back empty or shorter than PageSize; blocks scroll loading until a
        /// reload resets it.
        /// </summary>
        private bool _isFullyLoaded;
        private BatchObservableCollection<ProductListItemViewModel> _items;
        /// <summary>
        /// Makes AddToWishlist ignore a second tap while a wishlist call is still pending.
        /// </summary>
        private bool _isDoingWishlist;
        /// <summary>
        /// Latest provider load, starting as a completed task so a reload before any load does not
        /// wait.
        /// </summary>
        private Task _pageLoad = Task.CompletedTask;

        #endregion

        #region Properties

        /// <summary>
        /// Both services are resolved from the container on every access.
        /// </summary>
        private WishlistManager WishlistManager => AppContainer.Resolve<WishlistManager>();
        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        public BatchObservableCollection<ProductListItemViewModel> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                // Change notification is raised only when a different collection instance is
                // assigned.
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public IItemsProvider<ProductListItemViewModel> ItemsProvider
        {
            get { return (IItemsProvider<ProductListItemViewModel>)GetValue(ItemsProviderProperty); }
            set { SetValue(ItemsProviderProperty, value); }
        }

        public Command<ProductListItemViewModel> ItemTappedCommand
        {
            get { return (Command<ProductListItemViewModel>)GetValue(ItemTappedCommandProperty); }
            set { SetValue(ItemTappedCommandProperty, value); }
        }

        /// <summary>
        /// A new command instance is created on each read of this property.
        /// </summary>
        public ICommand AddToWishlistCommand => new Command<ProductListItemViewModel>(AddToWishlist);

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public bool IsWishlistEnabled
        {
            get { return (bool)GetValue(IsWishlistEnabledProperty); }
            set { SetValue(IsWishlistEnabledProperty, value); }
        }

        public bool IsNameVisible
        {
            get { return (bool)GetValue(IsNameVisibleProperty); }
            set { SetValue(IsNameVisibleProperty, value); }
        }

        public bool ConfirmRemoveFromWishlist
        {
            get { return (bool)GetValue(ConfirmRemoveFromWishlistProperty); }
            set { SetValue(ConfirmRemoveFromWishlistProperty, value); }
        }
        #endregion

        public ProductsListView()
        {
            InitializeComponent();
            Items = new BatchObservableCollection<ProductListItemViewModel>();
        }

        #region Events

        private void ItemsContainerScrolled(object sender, ScrolledEventArgs e)
        {
            try
            {
                CheckNextPageLoading(e.ScrollY);
            }
            catch (Exception x)
            {
                Logging.LogError("Exception scrolling items container", x);
            }
        }

        private void OnGridItemsLoaded(object sender, EventArgs args)
        {
            OnItemsLoadFinished();
        }

        private async void OnItemsProviderChanged(IItemsProvider<ProductListItemViewModel> oldProvider)
        {
            if (oldProvider != null)
            {
                oldProvider.ItemsLoaded -= OnItemsLoaded;
                oldProvider.ItemsAdded -= OnItemsAdded;
                oldProvider.ItemsRemoved -= OnItemsRemoved;
                oldProvider.ItemsReloaded -= OnItemsReloaded;
                oldProvider.ItemsDisposed -= OnItemsRemoved;
            }

            if (ItemsProvider == null)
                return;

            ItemsProvider.ItemsLoaded += OnItemsLoaded;
            ItemsProvider.ItemsAdded += OnItemsAdded;
            ItemsProvider.ItemsRemoved += OnItemsRemoved;
            ItemsProvider.ItemsReloaded += OnItemsReloaded;
            // Disposed items are removed from the list the same way as removed ones.
            ItemsProvider.ItemsDisposed += OnItemsRemoved;

            try
            {
                // Errors are caught here because an exception leaving this async void method could
                // not be observed by any caller.
                await LoadItems(0);
            }
            catch (Exception x)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", x);
            }
        }

        private void OnItemsLoadFinished()
        {
            // Undoes the subscription made in LoadItems, then clears IsLoading so the next page
            // can be requested.
            grid.ItemsLoaded -= OnGridItemsLoaded;

            IsLoading = false;
        }

        private void OnItemsLoaded(object sender, IEnumerable<ProductListItemViewModel> items)
        {
            // An empty or null page means nothing is left to fetch, and no grid render will
            // follow, so loading is ended here.
            if (items == null || !items.Any())
            {
                _isFullyLoaded = true;
                OnItemsLoadFinished();
                return;
            }

            // A short page is the last one: with PageSize 12, a page of 7 marks the list fully
            // loaded, while loading still ends through the grid event.
            if (items.Count() < PageSize)
                _isFullyLoaded = true;

            // The query is deferred and runs inside RemoveRange after the add, so products with a
            // blank name are appended with the page and then taken out again.
            var removed = items.Where(item => string.IsNullOrWhiteSpace(item.Name));
            Items.AddRange(items);
            OnItemsRemoved(sender, removed);
        }

        private void OnItemsAdded(object sender, IEnumerable<ProductListItemViewModel> items)
        {
            Items.AddRange(items);
        }

        private void OnItemsRemoved(object sender, IEnumerable<ProductListItemViewModel> items)
        {
            Items.RemoveRange(items);
        }

        private async void OnItemsReloaded(object sender, EventArgs args)
        {
            try
            {
                // Scroll loading stays off for the whole reload so only page 0 is requested;
                // Task.WhenAny below completes without rethrowing, so a failed earlier load does
                // not abort the reload.
                _isLoadOnScrollEnabled = false;
                // A page load still running lands before the list is cleared, and its loading
                // state is ended so page 0 is not dropped as a load already in progress.
                await Task.WhenAny(_pageLoad);
                OnItemsLoadFinished();
                // Resetting the flag before clearing Items lets the rebuilt list page again from
                // the start.
                _isFullyLoaded = false;
                Items.Clear();
                await LoadItems(0);

                _isLoadOnScrollEnabled = true;
            }
            catch (Exception x)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", x);
            }
        }

        #endregion

        #region Data

        private async void CheckNextPageLoading(double scrollY)
        {
            // Any of these conditions skips the check; a scroll position of 0 never triggers a
            // load.
            if (ItemsProvider == null || _isFullyLoaded || IsLoading || scrollY == 0 || !_isLoadOnScrollEnabled)
                return;

            // Remaining grid height below the viewport top, less two view heights: with grid
            // height 3000, scrollY 1800 and view height 600, 3000 - 1800 - 1200 = 0, so the next
            // page is requested while about one screen of items is still below the visible one.
            var scrollMax = (grid.Height - scrollY) - (2 * Height);

            // Integer division turns the item count into the next page index: 12 items with
            // PageSize 12 give (11 / 12) + 1 = 1, 24 items give (23 / 12) + 1 = 2, and 0 items
            // give 1 because -1 / 12 truncates to 0.
            int pageNumber = ((Items.Count - 1) / PageSize) + 1;

            try
            {
                if (scrollMax <= 0)
                    await LoadItems(pageNumber); // Start 1 window size ahead
            }
            catch (Exception x)
            {
                Logging.LogError("Exception scrolling items container", x);
            }
        }

        private async Task LoadItems(int pageNumber)
        {
            // A request made while a page is loading is dropped, not queued.
            if (IsLoading)
                return;

            IsLoading = true;

            // Subscribed before the provider call, so the grid's render of this page ends the
            // loading state.
            grid.ItemsLoaded += OnGridItemsLoaded;

            try
            {
                // Kept in a field so OnItemsReloaded can wait for a load still in progress.
                _pageLoad = ItemsProvider.Load(PageSize, pageNumber);
                await _pageLoad;
            }
            catch (Exception)
            {
                // A failed load ends the loading state, so later pages can still be requested.
                OnItemsLoadFinished();
                // Rethrown so each caller reports the failure in its own way.
                throw;
            }
        }

        private async void AddToWishlist(ProductListItemViewModel viewModel)
        {
            if (_isDoingWishlist)
                return;

            _isDoingWishlist = true;

            // The direction is fixed before the try so the catch can pick the add or remove
            // message.
            var adding = !viewModel.IsInWishlist;

            try
            {
                if (adding)
                {
                    Sku sku = await viewModel.GetSku();
                    // The flag takes the manager's result, so a false result leaves the product
                    // shown as not in the wishlist.
                    viewModel.IsInWishlist = await WishlistManager.AddProductToWishlist(viewModel.Code, sku, true);
                }
                else
                {
                    if (ConfirmRemoveFromWishlist)
                    {
                        var text = LocalizationService.GetText("AreYouSureYouWantToRemoveThisItemFromYourWishlist");

                        // Declining returns early; the finally block still clears
                        // _isDoingWishlist.
                        if (!await AlertService.DisplayConfirmationAsync(text, null, null, null))
                            return;
                    }

                    // A true result means the item was removed, hence the negation into
                    // IsInWishlist.
                    viewModel.IsInWishlist = !await RemoveFromWishlist(viewModel);
                }
            }
            catch (Exception x)
            {
                App.HandleException(LocalizationService.GetText(adding ? "UnableToAddProductToWishlist" : "UnableToRemoveProductFromWishlist"), x);
            }
            finally
            {
                _isDoingWishlist = false;
            }
        }

        /// <summary>
        /// Returns the manager's removal result, which AddToWishlist negates into IsInWishlist.
        /// </summary>
        private async Task<bool> RemoveFromWishlist(ProductListItemViewModel viewModel)
        {
            return await WishlistManager.RemoveSkuFromWishlist(viewModel.Code, true);
        }

        #endregion
    }
}
