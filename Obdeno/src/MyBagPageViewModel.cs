using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The My Bag tab: one MyBagItemViewModel per bag line (size, colour and gift edits happen on
    /// the line), the totals, the per-line options menu (move to wishlist, remove), discounts and
    /// the way into checkout. The lines are rebuilt whenever the bag changes or is merged.
    /// </summary>
    public class MyBagPageViewModel : PageViewModel
    {
        private ObservableCollection<MyBagItemViewModel> _items = new ObservableCollection<MyBagItemViewModel>();
        private bool _isEmpty = true;
        private int _itemCount;
        private decimal _subTotal;
        private decimal _total;
        private MyBagItemViewModel _selectedItem;
        private bool _canAddToWishlist;
        /// <summary>
        /// Counts loads, so a slower earlier load never replaces the lines of a later one.
        /// </summary>
        private int _loadVersion;
        private TaskCompletionSource<bool> _bagMergedSource;

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private WishlistManager WishlistMgr => AppContainer.Resolve<WishlistManager>();
        private IDialogService DialogService => AppContainer.Resolve<IDialogService>();

        /// <summary>
        /// The tab's page lives as long as the app, so the subscriptions are never removed
        /// (MessagingCenter holds subscribers weakly).
        /// </summary>
        public MyBagPageViewModel()
        {
            MessagingCenter.Subscribe<BagManager>(this, Messages.BAG_CHANGED_EVENT, sender => Refresh());
            MessagingCenter.Subscribe<BagManager>(this, Messages.BAG_MERGED_EVENT, sender =>
            {
                _bagMergedSource?.TrySetResult(true);
                Refresh();
            });
            MessagingCenter.Subscribe<Application>(this, Messages.DISCOUNT_APPLIED, sender => UpdateTotals());
            MessagingCenter.Subscribe<Discount>(this, Messages.DISCOUNT_REMOVED, sender => UpdateTotals());
        }

        protected override string ScreenName => "My Bag";

        public ObservableCollection<MyBagItemViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public bool IsEmpty
        {
            get => _isEmpty;
            private set => SetProperty(ref _isEmpty, value);
        }

        /// <summary>
        /// Number of pieces in the bag (quantities summed).
        /// </summary>
        public int ItemCount
        {
            get => _itemCount;
            private set => SetProperty(ref _itemCount, value);
        }

        public decimal SubTotal
        {
            get => _subTotal;
            private set => SetProperty(ref _subTotal, value);
        }

        /// <summary>
        /// What is left to pay after gift cards; the subtotal while the bag is only on the device.
        /// </summary>
        public decimal Total
        {
            get => _total;
            private set => SetProperty(ref _total, value);
        }

        /// <summary>
        /// The line whose options menu is open.
        /// </summary>
        public MyBagItemViewModel SelectedItem
        {
            get => _selectedItem;
            private set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// Whether the options menu offers moving the line to the wishlist.
        /// </summary>
        public bool CanAddToWishlist
        {
            get => _canAddToWishlist;
            private set => SetProperty(ref _canAddToWishlist, value);
        }

        public ICommand CheckoutCommand => new Command(Checkout);

        public ICommand ApplyDiscountsCommand => new Command(ApplyDiscounts);

        /// <summary>
        /// Bound by each line's MyBagItemView.
        /// </summary>
        public Command<MyBagItemViewModel> RemoveCommand => new Command<MyBagItemViewModel>(async item => await Remove(item));

        /// <summary>
        /// Bound by each line's MyBagItemView; opens the options menu for that line.
        /// </summary>
        public Command<MyBagItemViewModel> OptionsTappedCommand => new Command<MyBagItemViewModel>(ShowOptions);

        /// <summary>
        /// Options menu: moves SelectedItem to the wishlist and takes it out of the bag.
        /// </summary>
        public ICommand MoveToWishlistCommand => new Command(MoveToWishlist);

        /// <summary>
        /// Options menu: takes SelectedItem out of the bag.
        /// </summary>
        public ICommand RemoveSelectedItemCommand => new Command(RemoveSelectedItem);

        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                await Load();
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            AnalyticsTracker.TrackViewBag(BagMgr.MyBag.Items, BagMgr.GrandTotal);
        }

        private async void Refresh()
        {
            try
            {
                await Load();
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        /// <summary>
        /// Builds the lines from the bag, then fills in each line's product details before showing
        /// them.
        /// </summary>
        private async Task Load()
        {
            var version = ++_loadVersion;
            var lines = BagMgr.GetBagItems().Select(i => new MyBagItemViewModel(i, this)).ToList();
            await Task.WhenAll(lines.Select(LoadLineDetails));
            if (version != _loadVersion)
            {
                return;
            }

            Items = new ObservableCollection<MyBagItemViewModel>(lines);
            UpdateTotals();
        }

        /// <summary>
        /// A line whose details fail to load stays out of stock, so its pickers stay closed.
        /// </summary>
        private async Task LoadLineDetails(MyBagItemViewModel line)
        {
            try
            {
                var productDetails = await ProductManager.GetProductDetails(line.SkuCode);
                var sku = productDetails.Skus?.FirstOrDefault(s => s.Code == line.SkuCode);
                line.ProductDetails = productDetails;
                line.Code = productDetails.Code;
                line.Skus = productDetails.Skus;
                line.IsOutOfStock = sku == null;
                if (sku != null)
                {
                    line.Color = sku.Color?.Value;
                    // Set after Skus and ProductDetails: the setter filters the colours by size.
                    line.Size = sku.FullSize;
                    line.Image = ImageUrlBuilder.GetThumbnailImageUrl(productDetails.BaseImageUrl, sku.Image);
                }

                if (line.HasGWPChoices)
                {
                    line.GWPChoices = await Task.WhenAll(line.GWPLineItem.GWPChoiceItems.Select(code => ProductManager.GetProductDetails(code)));
                }
            }
            catch (Exception e)
            {
                Logging.LogError($"error loading bag item {line.SkuCode}", e);
            }
        }

        /// <summary>
        /// A bag that lives only on the device (no server bag id) has no server totals, so its
        /// subtotal is summed from the lines, whose prices are unit prices there.
        /// </summary>
        private void UpdateTotals()
        {
            var bag = BagMgr.MyBag;
            var isLocalBag = string.IsNullOrEmpty(bag.BagId);
            IsEmpty = BagMgr.IsBagEmpty();
            ItemCount = BagMgr.GetBagItemsQuantity();
            SubTotal = isLocalBag ? bag.Items.Sum(i => i.Price * i.Quantity) : bag.SubTotal;
            Total = isLocalBag ? SubTotal : BagMgr.GrandTotal;
        }

        /// <summary>
        /// Checkout needs a signed-in shopper. When the shopper signs in here, the guest bag is
        /// merged into the account's bag first, so checkout starts on the merged bag.
        /// </summary>
        private async void Checkout()
        {
            try
            {
                var wasLoggedIn = await UserMgr.IsLoggedIn();
                var bagMerged = _bagMergedSource = new TaskCompletionSource<bool>();
                var user = await PageFlowManager.EnsureAuthenticatedUser(AuthenticationContext.Checkout);
                if (user?.Token == null)
                {
                    return;
                }

                IsBusy = true;
                if (!wasLoggedIn)
                {
                    await bagMerged.Task;
                }

                if (!BagMgr.IsBagEmpty())
                {
                    AnalyticsTracker.TrackBeginCheckout(BagMgr.MyBag.SubTotal, BagMgr.MyBag.Coupons.FirstOrDefault(), BagMgr.MyBag.Items);
                    await BagMgr.CheckOut();
                }
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Discounts live on the server bag, so the shopper must be signed in.
        /// </summary>
        private async void ApplyDiscounts()
        {
            try
            {
                var user = await PageFlowManager.EnsureAuthenticatedUser(AuthenticationContext.Unspecified);
                if (user?.Token != null)
                {
                    await CheckoutPageFlowManager.ApplyDiscounts();
                }
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        /// <summary>
        /// The menu is anchored at the top-right corner of the screen. Gift and gift card lines
        /// have no options.
        /// </summary>
        private async void ShowOptions(MyBagItemViewModel item)
        {
            if (item?.IsOptionsEnabled != true)
            {
                return;
            }

            SelectedItem = item;
            CanAddToWishlist = !WishlistMgr.IsItemInWishlist(item.SkuCode);
            await DialogService.PresentOptionsMenu(this, VisualDesign.DeviceWidth, 0);
        }

        private async void MoveToWishlist()
        {
            var item = SelectedItem;
            await DialogService.DismissDialogAsync(false);
            if (item == null)
            {
                return;
            }

            try
            {
                var sku = item.Skus?.FirstOrDefault(s => s.Code == item.SkuCode);
                if (await WishlistMgr.AddProductToWishlist(item.SkuCode, sku, true))
                {
                    await Remove(item);
                }
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToAddProductToWishlist"], e);
            }
        }

        private async void RemoveSelectedItem()
        {
            var item = SelectedItem;
            await DialogService.DismissDialogAsync(false);
            await Remove(item);
        }

        /// <summary>
        /// The bag sends BAG_CHANGED_EVENT once the line is gone, which reloads the lines.
        /// </summary>
        private async Task Remove(MyBagItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            IsBusy = true;
            try
            {
                var bagItem = item.ToBagItem();
                await BagMgr.RemoveFromBag(bagItem);
                var sku = item.Skus?.FirstOrDefault(s => s.Code == item.SkuCode);
                if (sku != null)
                {
                    AnalyticsTracker.TrackRemoveFromBag(bagItem, sku);
                }
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
