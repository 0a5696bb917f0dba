/*
 * Keeps a paged product list in step with the wishlist. The raw wishlist entries sit in _items,
 * and product view models are fetched per page in Load or per change message. A semaphore with one
 * slot lets Load, ReloadList and the added and removed handlers run only one at a time. Messages
 * from the wishlist manager and language changes drive incremental updates or full reloads. The
 * first Initialize performs the initial reload, and changes to the SKU on an opened product page
 * become a remove followed by an add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class WishlistPageViewModel : ProductListPageViewModel
    {
        /// <summary>
        /// IsEmpty follows the displayed products, not the raw entries.
        /// </summary>
        private bool _isEmpty;
        protected override string ScreenName => "Wishlist Tab";

        UserManager UserMgr => AppContainer.Resolve<UserManager>();
        WishlistManager WishlistMgr => AppContainer.Resolve<WishlistManager>();
        INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public bool IsEmpty
        {
            get => _isEmpty;
            set => SetProperty(ref _isEmpty, value);
        }

        /// <summary>
        /// Raw wishlist entries; ReloadList replaces the whole list, and the change handlers edit
        /// it in place.
        /// </summary>
        List<WishlistItem> _items = new List<WishlistItem>();

        /// <summary>
        /// An initial count of 1 makes this a mutual-exclusion lock; it is not reentrant, so code
        /// holding it must not call ReloadList or Load.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Set before the first reload is awaited, so a second Initialize during that reload does
        /// not start another.
        /// </summary>
        bool _isInitialized;

        public WishlistPageViewModel()
        {
            // Busy from construction until the first Load finishes past its early-return check.
            IsBusy = true;

            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_ADDED, OnWishlistProductAdded);
            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_REMOVED, OnWishlistProductRemoved);
            MessagingCenter.Subscribe<WishlistManager>(this, Messages.WISHLIST_CLEARED, OnWishlistCleared);
            // A language change triggers a full reload, so product details are fetched again.
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, Messages.LANGUAGE_CHANGED, async(sender) =>
            {
                // reload items
                await ReloadList();
            });
        }


        /// <summary>
        /// Before initialization, Load reports null and returns without taking the lock or clearing
        /// IsBusy.
        /// </summary>
        public override async Task Load(int pageSize, int pageNumber)
        {
            if(!_isInitialized)
            {
                OnItemsLoaded(null);
                return;
            }

            await _semaphore.WaitAsync();

            try
            {
                // An empty wishlist reports an empty sequence rather than null and sets IsEmpty
                // directly.
                if (_items == null || !_items.Any())
                {
                    IsEmpty = true;
                    OnItemsLoaded(Enumerable.Empty<ProductListItemViewModel>());
                }
                else
                {
                    IsEmpty = false;

                    List<ProductListItemViewModel> productsToAdd = new List<ProductListItemViewModel>();

                    // Page numbers start at zero: with pageSize 20 and pageNumber 2 it skips 40
                    // entries and takes entries 40 through 59.
                    var items = _items.Skip(pageSize * pageNumber).Take(pageSize);
                    foreach (var item in items)
                    {
                        try
                        {
                            ProductListItemViewModel productViewModel = await GetItemViewModel(item);
                            // Entries whose details cannot be fetched, or whose price is zero or
                            // less, are skipped, so a page can deliver fewer than pageSize
                            // products.
                            if ((productViewModel != null) && productViewModel.Price > 0)
                            {
                                AddProduct(productViewModel);
                                productsToAdd.Add(productViewModel);
                            }
                        }
                        catch (ProductNotFoundException)
                        {
                            Logging.Log($"wish list item {item.Code} not found");
                        }
                        catch (Exception ex)
                        {
                            Logging.LogError($"error loadin wishlist item {item.Code}", ex);
                        }
                    }

                    // IsEmpty is recomputed from Products, so it can be true even though _items is
                    // not empty when every entry was skipped.
                    UpdateIsEmpty();
                    OnItemsLoaded(productsToAdd);
                }
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadProductsInWishlist"], ex);
            }
            finally
            {
                // The lock is released before IsBusy is cleared.
                _semaphore.Release();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Only the first call reloads. LoggedIn is attached once however often this runs, and
        /// OnPopped detaches it.
        /// </summary>
        protected override async Task Initialize()
        {
            // Runs the reload before the base Initialize.
            if(!_isInitialized)
            {
                _isInitialized = true;
                await ReloadList();
            }

            UserMgr.LoggedIn -= OnLoggedIn;
            UserMgr.LoggedIn += OnLoggedIn;

            await base.Initialize();
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();

            UserMgr.LoggedIn -= OnLoggedIn;
        }

        /// <summary>
        /// Opens a wishlist-specific product page and listens for SKU changes on it, attaching one
        /// handler per opened page.
        /// </summary>
        protected override async void OpenProductDetails(ProductListItemViewModel product)
        {
            try
            {
                var productDetails = await ProductManager.GetProductDetails(product.Code);
                var viewModel = new ProductPageWishlistItemViewModel(productDetails, product.Code);
                viewModel.ItemSkuChanged += OnItemSkuChanged;
                await NavService.PresentProductPage(viewModel);
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["ContentIsNoLongerAvailable"], ex);
            }
        }

        async void OnWishlistProductAdded(object sender, WishlistItem wishlistItem)
        {
            await _semaphore.WaitAsync();

            try
            {
                // Duplicates are filtered with Contains, which uses WishlistItem equality, while
                // removal matches by Code.
                if (!_items.Contains(wishlistItem))
                {
                    ProductListItemViewModel item = await GetItemViewModel(wishlistItem);

                    // The entry is not added to _items either, so it stays hidden until a later
                    // reload; the return still releases the lock through finally.
                    if (item == null)
                    {
                        Logging.LogError(Localized["ContentIsNoLongerAvailable"], null);
                        return;
                    }

                    _items.Add(wishlistItem);
                    AddProduct(item);

                    UpdateIsEmpty();
                    OnItemsAdded(new[] { item });
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(Localized["UnableToUpdateWishlist"], ex);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        async void OnWishlistProductRemoved(object sender, WishlistItem wishlistItem)
        {
            await _semaphore.WaitAsync();
            
            // IsBusy is set only after the lock is acquired, so a waiting removal does not show
            // busy early.
            IsBusy = true;

            try
            {
                if (_items.Any(i => i.Code == wishlistItem.Code))
                {
                    ProductListItemViewModel item = await GetItemViewModel(wishlistItem);

                    if (item == null)
                    {
                        Logging.LogError(Localized["ContentIsNoLongerAvailable"], null);
                        // Falls back to the displayed product, or to a minimal view model carrying
                        // only the Code, so removal still happens when the product no longer
                        // exists.
                        item = Products.FirstOrDefault(p => p.Code == wishlistItem.Code) ?? new ProductListItemViewModel { Code = wishlistItem.Code };
                    }

                    // Removes every entry with this code, and the product view model is removed by
                    // code as well.
                    _items.RemoveAll(i => i.Code == wishlistItem.Code);
                    RemoveProductWithCode(item.Code);

                    UpdateIsEmpty();
                    OnItemsRemoved(new[] { item });
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(Localized["UnableToUpdateWishlist"], ex);
            }
            finally
            {
                _semaphore.Release();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clearing the wishlist leads to a full reload instead of removing items one by one.
        /// </summary>
        private async void OnWishlistCleared(object sender)
        {
            await ReloadList();
        }

        void UpdateIsEmpty()
        {
            IsEmpty = !Products.Any();
        }

        private async void OnLoggedIn(object sender, AuthEventArgs e)
        {
            await ReloadList();
        }

        /// <summary>
        /// Clears the displayed products, refreshes the wishlist from the manager, and replaces
        /// _items. No product view models are built here; they come from Load.
        /// </summary>
        private async Task ReloadList()
        {
            await _semaphore.WaitAsync();

            try
            {
                // Products are cleared before the fetch, so a failed refresh leaves an empty list
                // and reports the error.
                ClearProducts();

                await WishlistMgr.RefreshWishlist(true);
                _items = (await WishlistMgr.GetProductsInWishlist()).ToList();

                OnItemsReloaded();
                UpdateIsEmpty();
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadProductsInWishlist"], ex);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// A null entry, a product that is not found, or any other failure yields null; only the
        /// last case is logged.
        /// </summary>
        async Task<ProductListItemViewModel> GetItemViewModel(WishlistItem wishlistItem)
        {
            if (wishlistItem != null)
            {
                try
                {
                    var productDetails = await ProductManager.GetProductDetails(wishlistItem.Code);
            
                    // Everything built here comes from the wishlist, so it is marked as in the
                    // wishlist.
                    return new ProductListItemViewModel(productDetails, null)
                    {
                        IsInWishlist = true,
                    };
                }
                catch (ProductNotFoundException)
                {
                }
                catch (Exception ex)
                {
                    Logging.LogError($"error getting wishlist item {wishlistItem.Code}", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Acts only when the new SKU has a code that differs from the old one. With no old SKU,
        /// the product code is removed; otherwise the old SKU's code is removed. The new SKU is
        /// then added. For example, going from SKU A to SKU B removes A and then adds B.
        /// </summary>
        private async void OnItemSkuChanged(object sender, SkuChangedEventArgs args)
        {
            if (args.NewSku?.Code != null)
            {
                if (args.OldSku?.Code != args.NewSku?.Code)
                {
                    IsBusy = true;

                    try
                    {
                        if (args.OldSku == null)
                        {
                            await WishlistMgr.RemoveSkuFromWishlist(args.ProductCode, false);
                        }
                        else
                        {
                            await WishlistMgr.RemoveSkuFromWishlist(args.OldSku.Code, false);
                        }

                        await WishlistMgr.AddProductToWishlist(args.NewSku.Code, args.NewSku, false);
                    }
                    catch (Exception ex)
                    {
                        App.HandleException(Localized["UnableToUpdateWishlist"], ex);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }
    }
}
