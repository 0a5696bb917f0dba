using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Screen model of a product grid and its ItemsProvider (ProductsListView): Load hands pages
    /// of products to the list through ItemsLoaded, and the other events add, remove or reload
    /// items. The products loaded so far are kept in Products.
    /// </summary>
    public abstract class ProductListPageViewModel : PageViewModel, IItemsProvider<ProductListItemViewModel>
    {
        private readonly List<ProductListItemViewModel> _products = new List<ProductListItemViewModel>();
        private readonly object _productsLock = new object();
        private readonly SemaphoreSlim _productsSemaphore = new SemaphoreSlim(1);

        private INavigationService NavigationService => AppContainer.Resolve<INavigationService>();

        public event EventHandler<IEnumerable<ProductListItemViewModel>> ItemsLoaded;
        public event EventHandler<IEnumerable<ProductListItemViewModel>> ItemsAdded;
        public event EventHandler<IEnumerable<ProductListItemViewModel>> ItemsRemoved;
        public event EventHandler ItemsReloaded;
        public event EventHandler<IEnumerable<ProductListItemViewModel>> ItemsDisposed;

        /// <summary>
        /// Opens the tapped product (bound to ProductsListView.ItemTappedCommand).
        /// </summary>
        public Command<ProductListItemViewModel> ItemTappedCommand => new Command<ProductListItemViewModel>(OpenProductDetails);

        /// <summary>
        /// A copy of the products loaded so far, so callers may enumerate it while it changes.
        /// </summary>
        protected IEnumerable<ProductListItemViewModel> Products
        {
            get
            {
                lock (_productsLock)
                {
                    return _products.ToList();
                }
            }
        }

        public abstract Task Load(int pageSize, int pageNumber);

        protected void OnItemsLoaded(IEnumerable<ProductListItemViewModel> items) => ItemsLoaded?.Invoke(this, items);

        protected void OnItemsAdded(IEnumerable<ProductListItemViewModel> items) => ItemsAdded?.Invoke(this, items);

        protected void OnItemsRemoved(IEnumerable<ProductListItemViewModel> items) => ItemsRemoved?.Invoke(this, items);

        protected void OnItemsReloaded() => ItemsReloaded?.Invoke(this, EventArgs.Empty);

        protected void AddProduct(ProductListItemViewModel product)
        {
            lock (_productsLock)
            {
                _products.Add(product);
            }
        }

        protected void AddProducts(IEnumerable<ProductListItemViewModel> products)
        {
            lock (_productsLock)
            {
                _products.AddRange(products);
            }
        }

        protected void ClearProducts()
        {
            lock (_productsLock)
            {
                _products.Clear();
            }
        }

        protected void RemoveProductWithCode(string code)
        {
            lock (_productsLock)
            {
                _products.RemoveAll(p => p.Code == code);
            }
        }

        /// <summary>
        /// Runs one asynchronous action on the products at a time.
        /// </summary>
        protected async Task PerformProductsActionWithAsyncLock(Func<Task> action)
        {
            await _productsSemaphore.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                _productsSemaphore.Release();
            }
        }

        protected void PerformProductsActionWithLock(Action action)
        {
            lock (_productsLock)
            {
                action();
            }
        }

        protected virtual async void OpenProductDetails(ProductListItemViewModel product)
        {
            try
            {
                await NavigationService.PresentProductPage(new ProductPageViewModel(product));
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], ex);
            }
        }
    }
}
