/*
 * Pages products for a list by fetching server pages on demand. Load calls LoadMoreProducts until
 * enough items exist to fill the requested page, or until the source is exhausted, and then hands
 * back that slice. Each fetched batch becomes item view models marked against the wishlist. While
 * pushed, the page tracks login, logout, wishlist and local-auth events to keep the wishlist flags
 * and busy state in sync. OnPopped removes those subscriptions, and ReloadProducts resets paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class DynamicProductListPageViewModel : ProductListPageViewModel
    {
        /// <summary>
        /// Holds the next server page to request, starting at 1, while Load's pageNumber is
        /// zero-based.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Set when a fetch returns null or no items. It stops further fetches until ReloadProducts
        /// clears it.
        /// </summary>
        private bool _isAllProductsLoaded;

        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private WishlistManager WishlistMgr => AppContainer.Resolve<WishlistManager>();

        public override async Task Load(int pageSize, int pageNumber)
        {
            // A subclass can veto the load; the list still receives an OnItemsLoaded call, with
            // null.
            if (!OnProductsLoading(pageSize, pageNumber))
            {
                OnItemsLoaded(null);
                return;
            }

            IsBusy = true;
            try
            {
                // Load needs pageSize*(pageNumber+1) items, so size 20 and page 2 need 60. One
                // call may therefore fetch several server pages before the loop ends.
                while (!HasAvailableProducts((pageSize * (pageNumber + 1))))
                {
                    await LoadMoreProducts();
                }

                // On the last page this slice can be short or empty.
                var currentPageItems = Products.Skip(pageNumber * pageSize).Take(pageSize);
                OnProductsLoaded(currentPageItems);
                OnItemsLoaded(currentPageItems);
                OnProductsAdded();
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadProducts"], e);
                // A failure reports null to the list, just as a vetoed load does.
                OnItemsLoaded(null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected virtual bool OnProductsLoading(int pageSize, int pageNumber)
        {
            return true;
        }

        protected virtual void OnProductsLoaded(IEnumerable<ProductListItemViewModel> products)
        { }

        protected virtual void OnProductsAdded()
        { }

        protected virtual BrowseGroupParameters GetParameters()
        {
            // The base class sends only the page number; subclasses override this to build other
            // parameters.
            return new BrowseGroupParameters { PageNumber = _currentPage };
        }

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            UserMgr.LoggedIn += OnLoggedIn;
            UserMgr.LoggedOut += OnLoggedOut;
            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_ADDED, 
                OnWishlistItemAdded);
            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_REMOVED, 
                OnWishlistItemRemoved);
            // The busy state follows the local authentication that UserManager begins and ends.
            MessagingCenter.Subscribe<UserManager>(this, Messages.BEGIN_LOCAL_AUTH, um => IsBusy = true);
            MessagingCenter.Subscribe<UserManager>(this, Messages.END_LOCAL_AUTH, um => IsBusy = false);
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Each subscription made in OnPushed is undone here, so a popped page stops reacting
            // to these events.
            UserMgr.LoggedIn -= OnLoggedIn;
            UserMgr.LoggedOut -= OnLoggedOut;
            MessagingCenter.Unsubscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_ADDED);
            MessagingCenter.Unsubscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_REMOVED);
            MessagingCenter.Unsubscribe<UserManager>(this, Messages.BEGIN_LOCAL_AUTH);
            MessagingCenter.Unsubscribe<UserManager>(this, Messages.END_LOCAL_AUTH);
        }

        protected internal override async Task OnNetworkReconnected()
        {
            await base.OnNetworkReconnected();
            // After a reconnect, the loaded items are discarded and paging starts over.
            ReloadProducts();
        }

        private void OnWishlistItemAdded(object sender, WishlistItem item)
        {
            // Every loaded item now in the wishlist (its code or one of its SKUs) is updated.
            foreach (ProductListItemViewModel p in Products.Where(p => WishlistMgr.IsItemInWishlist(p.Code)))
            {
                // Only items whose flag would change are assigned.
                if (!p.IsInWishlist)
                    p.IsInWishlist = true;
            }
        }

        private void OnWishlistItemRemoved(object sender, WishlistItem item)
        {
            // The removed item itself is not used; every loaded item that no longer matches the
            // wishlist is cleared.
            foreach (ProductListItemViewModel p in Products.Where(p => !WishlistMgr.IsItemInWishlist(p.Code)))
            {
                if (p.IsInWishlist)
                    p.IsInWishlist = false;
            }
        }

        protected void ReloadProducts()
        {
            ClearProducts();
            // Paging restarts at 1 because ClearProducts empties the list that Load counts
            // against.
            _currentPage = 1;
            _isAllProductsLoaded = false;
            OnItemsReloaded();
        }

        private async Task LoadMoreProducts()
        {
            var parameters = GetParameters();
            var products = await GetProductPage(parameters);
            // A null page means there is no more data, and _currentPage is not advanced.
            if (products == null)
            {
                _isAllProductsLoaded = true;
                return;
            }
            // The page counter advances before the view models are built, so the next fetch asks
            // for the following page even if this batch is empty.
            _currentPage++;
            var viewModels = await CreateViewModels(products);
            // If there are no products at all don't try to reload any more
            if (viewModels == null || !viewModels.Any())
                _isAllProductsLoaded = true;
            AddProducts(viewModels);
        }

        protected virtual async Task<IEnumerable<Product>> GetProductPage(BrowseGroupParameters parameters)
        {
            return await ProductManager.GetProducts(parameters);
        }

        private bool HasAvailableProducts(int count)
        {
            // Returning true once the source is exhausted stops Load's loop on a short last page.
            return _isAllProductsLoaded || Products.Count() >= count;
        }

        private async Task<IEnumerable<ProductListItemViewModel>> CreateViewModels(IEnumerable<Product> products)
        {
            // ToList fixes the instances, so the wishlist check and AddProducts see the same
            // objects rather than a re-run Select.
            var viewModels = products.Select(x => new ProductListItemViewModel(x)).ToList();
            await CheckViewModelsAgainstWishlist(viewModels);
            return viewModels;
        }

        private async void OnLoggedIn(object sender, AuthEventArgs e)
        {
            try
            {
                // Re-checks every loaded item against the wishlist after login, inside
                // PerformProductsActionWithAsyncLock.
                await PerformProductsActionWithAsyncLock(async () =>
                {
                    await CheckViewModelsAgainstWishlist(Products);
                });
            }
            catch (Exception ex)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", ex);
            }
        }

        private void OnLoggedOut(object sender, AuthEventArgs e)
        {
            // On logout every loaded item loses its wishlist flag, without querying the wishlist.
            PerformProductsActionWithLock(() =>
            {
                foreach (ProductListItemViewModel v in Products)
                {
                    v.IsInWishlist = false;
                }
            });
        }

        private async Task CheckViewModelsAgainstWishlist(IEnumerable<ProductListItemViewModel> viewModels)
        {
            // One wishlist fetch serves the whole batch; an item matches by its code or one of its
            // SKUs.
            await WishlistMgr.GetProductsInWishlist();
            foreach (ProductListItemViewModel viewModel in viewModels)
            {
                viewModel.IsInWishlist = WishlistMgr.IsItemInWishlist(viewModel.Code);
            }
        }
    }
}
