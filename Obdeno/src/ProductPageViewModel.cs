/*
 * Backs a product detail page: it loads a product's details by code, chooses a SKU, and derives
 * from that SKU the price, color and size pickers, image gallery, video link, nearby stores,
 * wishlist flag and action button state. Loading runs Initialize or OnAppearing into
 * LoadProductDetails, then UpdateData and UpdateProductDetails, whose ProductDetails assignment
 * triggers OnProductDetailsChanged; that picks CurrentSku, whose setter runs OnSkuChanged to
 * refresh everything tied to the SKU. Picking a color or size calls ReloadCurrentSku, which
 * refetches details for the matching SKU and then raises ItemSkuChanged. OnPushed registers
 * messaging-center handlers that OnPopped must remove with the same type arguments, and every
 * service is resolved from the container on each access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;

using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Obdeno
{
    /// <summary>
    /// Subclasses change the action button, visibility flags, button appearance and the initial
    /// color and size choice through the virtual members, while loading and SKU selection stay
    /// here.
    /// </summary>
    public class ProductPageViewModel : PageViewModel
    {
        #region Private Data Members

        /// <summary>
        /// Fetch key for LoadProductDetails, and the wishlist key when no SKU is current.
        /// </summary>
        protected string _productCode;

        /// <summary>
        /// Matches SKUs whose color value equals the selected color; SelectedColor is read when the
        /// filter runs, not when it is built, so it follows the current selection.
        /// </summary>
        private readonly Func<Sku, bool> _skuColorFilter;

        /// <summary>
        /// Matches size value and dimension; a SKU without a dimension compares null against
        /// SelectedSize?.Dimension, so it matches only a size whose dimension is also null.
        /// </summary>
        private readonly Func<Sku, bool> _skuSizeFilter;

        private ProductDetails _productDetails;

        private Sku _currentSku;

        private bool _isFirstAppearance = true;

        /// <summary>
        /// True between OnAppearing and OnDisappearing; OnLanguageChanged reloads at once only
        /// while this is set.
        /// </summary>
        private bool _isCurrentPage = false;

        /// <summary>
        /// Set when the language changes while the page is hidden; OnAppearing clears it and
        /// reloads the details.
        /// </summary>
        private bool _mustRefreshData = false;

        /// <summary>
        /// Starts true so the first successful UpdateData loads related products; it is cleared
        /// before that load and set again only by a language change, so other refreshes reuse the
        /// loaded list.
        /// </summary>
        private bool _mustRefreshRelatedProducts = true;

        private bool _isProductAvailable = true;

        private bool _isBOPISVisible = true;

        private bool _canAddToWishlist = true;

        private bool _isActionButtonVisible = true;

        /// <summary>
        /// Plain URL list kept in step with ProductImages; the full-screen gallery receives it
        /// along with CurrentImageIndex.
        /// </summary>
        private List<string> _productImageUrlList = new List<string>();

        private ColorItemViewModel _selectedColor;

        private SizeItemViewModel _selectedSize;

        private string _formattedCode;

        private int _currentImageIndex;

        private decimal _price;

        private string _description;

        private string _details;

        private string _sizeHelpText;

        private string _colorHelpText;

        private bool _hasDescription;

        private bool _hasDetails;

        private bool _isKlarnaOSMEnabled;

        private bool _hasVideo;

        private ObservableCollection<ImageGalleryItemViewModel> _productImages;

        /// <summary>
        /// Replaced on every UpdateData; StyleIt opens the last entry.
        /// </summary>
        private List<ProductEnsemble> _ensembles = new List<ProductEnsemble>();

        private bool _isColorPickerEnabled = true;

        private bool _isInWishlist;

        private ObservableCollection<RelatedProductViewModel> _relatedProducts;

        private string _relatedProductsCountText;

        private bool _relatedProductsVisible;

        private string _moreToLoveHelpText;
        /// <summary>
        /// SKU asked for at construction; when set, OnProductDetailsChanged chooses it over the
        /// default SKU and UpdateData refreshes the wishlist flag for it.
        /// </summary>
        protected string _skuCode;

        /// <summary>
        /// Store used by ReserveNow; UpdateStores keeps it when a store with the same id is still
        /// listed, and otherwise falls back to the first store.
        /// </summary>
        private Store _selectedStore;

        private bool _areStoresAvailable;

        private bool _isLocationAvailable;

        private bool _hasEnsemble;

        private bool _isReserveNowEnabled;

        /// <summary>
        /// Read by the IsProductAvailable setter: while true, the color picker stays disabled even
        /// for an available product.
        /// </summary>
        protected bool _isBopis;

        private bool _isBOPISPanelOpen;

        private bool _isWaitingForLocation;

        private ObservableCollection<ColorItemViewModel> _colors;

        private ObservableCollection<SizeItemViewModel> _sizes;

        private ObservableCollection<StoreViewModel> _stores;

        private string _actionButtonText;

        private bool _actionButtonEnabled;

        /// <summary>
        /// Built by UpdateVideoUrl from the configured base URL, public id and format, and passed
        /// to the video page.
        /// </summary>
        private string _videoUrl;


        #endregion //Private Data Members

        #region Delegates

        /// <summary>
        /// Raised after each color or size change with the SKU before and after the reload; both
        /// can be the same when the reload was skipped or found nothing.
        /// </summary>
        public event EventHandler<SkuChangedEventArgs> ItemSkuChanged;

        #endregion

        #region Constructor
        /// <summary>
        /// The list price shows until details load and OnSkuChanged replaces it with the SKU price.
        /// </summary>
        public ProductPageViewModel(ProductListItemViewModel product) : this(product.Code)
        {
            Price = product.Price;
        }

        public ProductPageViewModel(ProductDetails productDetails, string skuCode) : this(productDetails.Code)
        {
            // Assigned before ProductDetails so OnProductDetailsChanged picks this SKU; the
            // explicit CurrentSku assignment after it is then a no-op when that SKU was already
            // chosen.
            _skuCode = skuCode;
            ProductDetails = productDetails;
            // For details holding SKUs "A" and "B" with skuCode "B", CurrentSku becomes B; an
            // unknown code gives null, which OnSkuChanged treats as unavailable.
            CurrentSku = productDetails.Skus?.FirstOrDefault(s => s.Code == skuCode);
        }

        public ProductPageViewModel(string productCode)
        {
            // Stays busy until Initialize clears it in its finally block.
            IsBusy = true;
            _productCode = productCode;
            _skuColorFilter = x => x.Color?.Value == SelectedColor.Value;
            _skuSizeFilter = x => x.Size.Value == SelectedSize.Value && x.Dimension?.Value == SelectedSize?.Dimension;
            ActionButtonText = Localized["AddToMyBag"];
            ActionButtonEnabled = true;
            // Non-null from the start, because UpdateStores calls Stores.Any() even when no store
            // list was fetched.
            Stores = new ObservableCollection<StoreViewModel>();
        }


        #endregion //Constructor

        #region Navigation

        /// <summary>
        /// Lets the page scroll to a section that was just expanded or collapsed.
        /// </summary>
        public event EventHandler<Element> ScrollToRequested;

        protected void OnScrollToRequested(Element element)
        {
            ScrollToRequested?.Invoke(this, element);
        }

        /// <summary>
        /// Each read builds a new Command, so bindings get a fresh instance on every get.
        /// </summary>
        public ICommand SectionToggledCommand => new Command<CollapsibleSection>(SectionToggled);

        private void SectionToggled(CollapsibleSection section)
        {
            OnScrollToRequested(section);
        }

        public ICommand WearItTodaySectionToggledCommand => new Command<CollapsibleSection>(WearItTodaySectionToggled);

        private void WearItTodaySectionToggled(CollapsibleSection section)
        {
            // Persists the expanded state; UpdateStores restores it as the panel state whenever
            // location permission is not Allowed.
            PrefsService.SetIsBopisVisible(section.IsDetailVisible);
        }

        public ICommand ReserveNowCommand => new Command(ReserveNow);

        /// <summary>
        /// Busy, reserve and location-wait flags are restored whether the add succeeds or fails, so
        /// after a failure the shopper can reserve again while a store has stock.
        /// </summary>
        private async void ReserveNow()
        {
            IsBusy = true;
            IsReserveNowEnabled = false;
            IsWaitingForLocation = true;
            // The selected store goes on the bag item, which is what ties the reservation to that
            // store.
            if (await AddToBagInternal(_selectedStore))
            {
                IsBOPISVisible = false;
                // When the reserved item is the only one in the bag, a logged-in shopper goes
                // straight to checkout; in every other case the added-to-bag message is shown.
                if (BagMgr.GetBagItemsQuantity() == 1)
                {
                    if (!await UserMgr.IsLoggedIn())
                    {
                        await ShowAddedToBagMessage();
                        IsReserveNowEnabled = true;
                        IsWaitingForLocation = false;
                    }
                    else
                    {
                        await ShowCheckout();
                        IsReserveNowEnabled = true;
                        IsWaitingForLocation = false;
                    }
                }
                else
                {
                    await ShowAddedToBagMessage();
                    IsReserveNowEnabled = true;
                    IsWaitingForLocation = false;
                }
            }
            else
            {
                // AddToBagInternal's finally has already recomputed ActionButtonEnabled, so
                // reserve comes back only if stores remain and the SKU can still be ordered.
                IsReserveNowEnabled = AreStoresAvailable && ActionButtonEnabled;
                IsWaitingForLocation = false;
            }
            IsBusy = false;
        }

        private async Task ShowCheckout()
        {
            await BagMgr.CheckOut();
        }

        public ICommand LocationTappedCommand => new Command(LocationTapped);

        private async void LocationTapped()
        {
            // A never-asked status goes to the permission prompt; any other status, including one
            // already granted, offers the system settings.
            if (await PermissionsService.GetLocationMonitoringStatus() == PermissionStatusPref.NotDetermined)
            {
                await PageFlowManager.AskLocationPermission();
            }
            else
            {
                bool answer = await AlertService.DisplayConfirmationAsync(Localized["TurnOnLocationServices"], null, Localized["Settings"], Localized["Close"]);

                if (answer)
                {
                    Platform.OpenSettings();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each of these service properties resolves from AppContainer on every access; nothing is
        /// cached on the view model.
        /// </summary>
        private WishlistManager WishlistManager => AppContainer.Resolve<WishlistManager>();

        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private UserManager UserMgr => AppContainer.Resolve<UserManager>();

        private IPermissionsService PermissionsService => AppContainer.Resolve<IPermissionsService>();

        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private IVideoResourceApi VideoApi => AppContainer.Resolve<IVideoResourceApi>();

        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        private IDialogService DialogService => AppContainer.Resolve<IDialogService>();

        /// <summary>
        /// A change counts when a non-null value replaces null, or when the new value differs both
        /// by reference and by Equals; availability is recomputed before OnProductDetailsChanged
        /// runs so that method sees the new out-of-stock and sold-out state.
        /// </summary>
        public ProductDetails ProductDetails
        {
            get => _productDetails;
            set
            {
                if ((_productDetails == null && value != null) || (!ReferenceEquals(_productDetails, value) && !_productDetails.Equals(value)))
                {
                    _productDetails = value;
                    IsProductAvailable = !ProductDetails.IsOutOfStock && !ProductDetails.IsSoldOut;
                    RaisePropertyChanged(nameof(ProductDetails));
                    OnProductDetailsChanged();
                }
            }
        }

        /// <summary>
        /// Uses the same change rule as ProductDetails; the old SKU is captured first so
        /// OnSkuChanged can compare images between the two.
        /// </summary>
        public Sku CurrentSku
        {
            get => _currentSku;
            set
            {
                if ((_currentSku == null && value != null) || (!ReferenceEquals(_currentSku, value) && !_currentSku.Equals(value)))
                {
                    Sku oldSku = _currentSku;
                    _currentSku = value;
                    RaisePropertyChanged(nameof(CurrentSku));
                    OnSkuChanged(oldSku, _currentSku);
                }
            }
        }

        /// <summary>
        /// Only reference equality is checked, so a new view model for the same color still
        /// triggers OnSelectedColorChanged and a SKU reload.
        /// </summary>
        public ColorItemViewModel SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (!ReferenceEquals(_selectedColor, value))
                {
                    _selectedColor = value;
                    RaisePropertyChanged(nameof(SelectedColor));
                    OnSelectedColorChanged();
                }
            }
        }

        public int CurrentImageIndex
        {
            get => _currentImageIndex;
            set => SetProperty(ref _currentImageIndex, value);
        }

        /// <summary>
        /// Also signals Price so price bindings refresh whenever the style code text changes.
        /// </summary>
        public string FormattedCode
        {
            get => _formattedCode;
            set
            {
                if (_formattedCode != value)
                {
                    _formattedCode = value;
                    RaisePropertyChanged(nameof(FormattedCode));
                    RaisePropertyChanged(nameof(Price));
                }
            }
        }

        /// <summary>
        /// The URL list is rebuilt from the new collection, so a null value is not accepted here;
        /// LoadImages passes an empty collection instead.
        /// </summary>
        public ObservableCollection<ImageGalleryItemViewModel> ProductImages
        {
            get => _productImages;
            set
            {
                _productImages = value;
                _productImageUrlList = value.Select(v => v.ImageUrl).ToList();
                RaisePropertyChanged(nameof(ProductImages));
            }
        }

        /// <summary>
        /// Like SelectedColor, a new reference for the same size still triggers
        /// OnSelectedSizeChanged.
        /// </summary>
        public SizeItemViewModel SelectedSize
        {
            get => _selectedSize;
            set
            {
                if (!ReferenceEquals(_selectedSize, value))
                {
                    _selectedSize = value;
                    RaisePropertyChanged(nameof(SelectedSize));
                    OnSelectedSizeChanged();
                }
            }
        }

        public bool IsInWishlist
        {
            get => _isInWishlist;
            set => SetProperty(ref _isInWishlist, value);
        }

        #region BOPIS State

        public bool IsLocationAvailable
        {
            get => _isLocationAvailable;
            set => SetProperty(ref _isLocationAvailable, value);
        }

        public bool HasEnsemble
        {
            get => _hasEnsemble;
            set => SetProperty(ref _hasEnsemble, value);
        }

        public bool IsColorPickerEnabled
        {
            get => _isColorPickerEnabled;
            set => SetProperty(ref _isColorPickerEnabled, value);
        }

        public bool IsBOPISPanelOpen
        {
            get => _isBOPISPanelOpen;
            set => SetProperty(ref _isBOPISPanelOpen, value);
        }

        public bool IsWaitingForLocation
        {
            get => _isWaitingForLocation;
            set => SetProperty(ref _isWaitingForLocation, value);
        }

        /// <summary>
        /// A different collection whose items are sequence-equal to the current one is ignored,
        /// keeping the old instance and raising nothing; only real content changes reach the
        /// bindings.
        /// </summary>
        public ObservableCollection<ColorItemViewModel> Colors
        {
            get => _colors;
            set
            {
                if ((_colors == null && value != null) || (_colors != value && !_colors.SequenceEqual(value)))
                {
                    _colors = value;
                    RaisePropertyChanged(nameof(Colors));
                }
            }
        }

        /// <summary>
        /// Same rule as Colors: a sequence-equal replacement keeps the existing collection.
        /// </summary>
        public ObservableCollection<SizeItemViewModel> Sizes
        {
            get => _sizes;
            set
            {
                if ((_sizes == null && value != null) || (_sizes != value && !_sizes.SequenceEqual(value)))
                {
                    _sizes = value;
                    RaisePropertyChanged(nameof(Sizes));
                }
            }
        }

        public ObservableCollection<StoreViewModel> Stores
        {
            get => _stores;
            set => SetProperty(ref _stores, value);
        }

        public ObservableCollection<RelatedProductViewModel> RelatedProducts
        {
            get => _relatedProducts;
            set => SetProperty(ref _relatedProducts, value);
        }

        public string RelatedProductsCountText
        {
            get => _relatedProductsCountText;
            set => SetProperty(ref _relatedProductsCountText, value);
        }

        public string MoreToLoveHelpText
        {
            get => _moreToLoveHelpText;
            set => SetProperty(ref _moreToLoveHelpText, value);
        }

        public bool RelatedProductsVisible
        {
            get => _relatedProductsVisible;
            set => SetProperty(ref _relatedProductsVisible, value);
        }

        #endregion

        public decimal Price
        {
            get => _price;
            set => SetProperty(ref _price, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        public string SizeHelpText
        {
            get => _sizeHelpText;
            set => SetProperty(ref _sizeHelpText, value);
        }

        public string ColorHelpText
        {
            get => _colorHelpText;
            set => SetProperty(ref _colorHelpText, value);
        }

        /// <summary>
        /// Side effects run only on an actual change: the color picker follows availability unless
        /// _isBopis is set, and the action button visibility follows through the virtual hook.
        /// </summary>
        public bool IsProductAvailable
        {
            get => _isProductAvailable;
            set
            {
                if (_isProductAvailable != value)
                {
                    _isProductAvailable = value;
                    IsColorPickerEnabled = value && !_isBopis;
                    SetActionButtonVisible(value);
                    RaisePropertyChanged(nameof(IsProductAvailable));
                }
            }
        }

        /// <summary>
        /// Hook that subclasses can override to show or hide the action button on their own terms.
        /// </summary>
        protected virtual void SetActionButtonVisible(bool actionButtonVisible)
        {
            IsActionButtonVisible = actionButtonVisible;
        }

        public virtual bool IsActionButtonVisible
        {
            get => _isActionButtonVisible;
            set => SetProperty(ref _isActionButtonVisible, value);
        }

        public bool HasDescription
        {
            get => _hasDescription;
            set => SetProperty(ref _hasDescription, value);
        }

        public bool HasDetails
        {
            get => _hasDetails;
            set => SetProperty(ref _hasDetails, value);
        }

        public virtual bool IsKlarnaOSMEnabled
        {
            get => _isKlarnaOSMEnabled;
            set => SetProperty(ref _isKlarnaOSMEnabled, value);
        }

        public virtual bool HasVideo
        {
            get => _hasVideo;
            set => SetProperty(ref _hasVideo, value);
        }

        public virtual bool IsBOPISVisible
        {
            get => _isBOPISVisible;
            set => SetProperty(ref _isBOPISVisible, value);
        }

        public virtual bool CanAddToWishlist
        {
            get => _canAddToWishlist;
            set => SetProperty(ref _canAddToWishlist, value);
        }

        #region Commands

        /// <summary>
        /// Built through the virtual CreateActionCommand on each read, so subclasses can replace
        /// what the main button does.
        /// </summary>
        public ICommand ActionCommand => CreateActionCommand();

        public ICommand ToggleInWishlistCommand => new Command(ToggleInWishlist);

        public ICommand StyleItCommand => new Command(StyleIt);

        public ICommand SizeChartCommand => new Command(ViewSizeChart);

        public ICommand SelectStoreCommand => new Command<StoreViewModel>(SelectStore);

        public ICommand ShareCommand => new Command(ShareProduct);

        public ICommand OpenRelatedProductCommand => new Command<string>(OpenRelatedProduct);

        public ICommand ShowVideoCommand => new Command(ShowVideo);

        #region Action Button
        public string ActionButtonText
        {
            get => _actionButtonText;
            set => SetProperty(ref _actionButtonText, value);
        }

        public bool ActionButtonEnabled
        {
            get => _actionButtonEnabled;
            set => SetProperty(ref _actionButtonEnabled, value);
        }

        #endregion 

        #region BOPIS
        public bool IsReserveNowEnabled
        {
            get => _isReserveNowEnabled;
            set => SetProperty(ref _isReserveNowEnabled, value);
        }
        /// <summary>
        /// Reserve enablement is recomputed only when this flag flips; ReserveNow otherwise sets
        /// IsReserveNowEnabled directly.
        /// </summary>
        public bool AreStoresAvailable
        {
            get => _areStoresAvailable;
            set
            {
                if (_areStoresAvailable != value)
                {
                    _areStoresAvailable = value;
                    RaisePropertyChanged(nameof(AreStoresAvailable));
                    IsReserveNowEnabled = value && ActionButtonEnabled;
                }
            }
        }
        #endregion

        #endregion

        #region Appearance
        /// <summary>
        /// Default add-to-bag look; subclasses override these to restyle the action button.
        /// </summary>
        public virtual StateColors ActionButtonBackgroundColors => Obdeno.Colors.ADD_TO_BAG_BUTTON_BACKGROUND;

        public virtual Color ActionButtonBorderColor => Obdeno.Colors.BRAND_RED;

        public virtual Style ActionButtonTextStyle => (Style)App.CurrentApp.Resources["AddToBagButtonText"];
        #endregion

        #endregion

        #region override

        /// <summary>
        /// The base setup runs first, then the details; IsBusy is cleared in finally even when
        /// loading or the Klarna check throws.
        /// </summary>
        protected override async Task Initialize()
        {
            await base.Initialize();
            try
            {
                await LoadProductDetails();
                if (ProductDetails != null)
                {
                    // A view is reported to analytics only when details actually loaded.
                    AnalyticsTracker.TrackViewItem(this.ProductDetails);
                }

                var isKlarnaOsmEnabled = await KlarnaPayService.IsEnabled();
                // Klarna messaging needs both the service to report enabled and the feature flag
                // to be on.
                IsKlarnaOSMEnabled = isKlarnaOsmEnabled && FeatureFlagManager.IsUsingKlarnaOSM;

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// On failure the visibility is recomputed from whatever RelatedProducts already holds; on
        /// a first load that is null, so the section stays hidden with empty count text.
        /// </summary>
        protected virtual async Task LoadRelatedProducts()
        {
            try
            {
                UpdateRelatedProducts(await ProductManager.GetRelatedProducts(_productDetails));
            }
            catch (Exception)
            {
                UpdateRelatedProductsVisibility();
            }
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            // Data held back while the page was hidden is reloaded before the page is marked
            // current.
            if (_mustRefreshData)
            {
                _mustRefreshData = false;
                await LoadProductDetails();
            }
            _isCurrentPage = true;
        }

        protected internal override Task OnDisappearing()
        {
            _isCurrentPage = false;
            return base.OnDisappearing();
        }

        /// <summary>
        /// Every subscription here has a matching Unsubscribe in OnPopped with the same type
        /// arguments; adding one without the other leaves a handler attached to a popped page.
        /// </summary>
        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, (sender) =>
            {
                OnLanguageChanged();
            });
            MessagingCenter.Subscribe<Application>(this, Messages.LOCATION_CHANGED, OnLocationChanged);
            MessagingCenter.Subscribe<Application, PermissionStatusPref>(this, Messages.LOCATION_PERMISSION_CHANGED, OnLocationStatusChanged);
            MessagingCenter.Subscribe<UserManager>(this, Messages.BEGIN_LOCAL_AUTH, (um) =>
            {
                IsBusy = true;
            });
            MessagingCenter.Subscribe<UserManager>(this, Messages.END_LOCAL_AUTH, (um) =>
            {
                IsBusy = false;
            });
            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_ADDED, (WishlistManager sender, WishlistItem item) =>
            {
                // A wishlist change made anywhere recomputes the flag for the current SKU code, or
                // for the product code when no SKU is current.
                UpdateIsInWishlist(CurrentSku?.Code ?? _productCode);
            });
            MessagingCenter.Subscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_REMOVED, (WishlistManager sender, WishlistItem item) =>
            {
                UpdateIsInWishlist(CurrentSku?.Code ?? _productCode);
            });
            
            MessagingCenter.Subscribe<Application>(this, Messages.PAY_ORDER_START, (sender) =>
            {
                IsBusy = true;
            });
            MessagingCenter.Subscribe<Application>(this, Messages.PAY_ORDER_FINISH, (sender) =>
            {
                IsBusy = false;
            });
        }

        protected internal override async Task OnPopped()
        {
            MessagingCenter.Unsubscribe<Application>(this, Messages.LANGUAGE_CHANGED);
            MessagingCenter.Unsubscribe<Application>(this, Messages.LOCATION_CHANGED);
            MessagingCenter.Unsubscribe<Application, PermissionStatusPref>(this, Messages.LOCATION_PERMISSION_CHANGED);
            MessagingCenter.Unsubscribe<UserManager>(this, Messages.BEGIN_LOCAL_AUTH);
            MessagingCenter.Unsubscribe<UserManager>(this, Messages.END_LOCAL_AUTH);
            MessagingCenter.Unsubscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_ADDED);
            MessagingCenter.Unsubscribe<WishlistManager, WishlistItem>(this, Messages.WISHLIST_PRODUCT_REMOVED);
            MessagingCenter.Unsubscribe<Application>(this, Messages.PAY_ORDER_START);
            MessagingCenter.Unsubscribe<Application>(this, Messages.PAY_ORDER_FINISH);
            await base.OnPopped();
        }

        /// <summary>
        /// Button text is localized right away; related products are marked for reload, and the
        /// details reload now when visible or on the next OnAppearing.
        /// </summary>
        protected virtual async void OnLanguageChanged()
        {
            IsBusy = true;
            ActionButtonText = ProductDetails.IsComingSoon ? Localized ["ComingSoon"] : Localized ["AddToMyBag"];
            _mustRefreshRelatedProducts = true;
            if (_isCurrentPage)
            {
                await LoadProductDetails();
            }
            else
            {
                _mustRefreshData = true;
            }
            IsBusy = false;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Description and details flags depend on IsProductAvailable, so this runs last in
        /// OnProductDetailsChanged, after availability has its final value; pipe-separated details
        /// become list markup.
        /// </summary>
        protected virtual void SetInitialAttributes()
        {
            Description = ProductDetails.Description;
            Details = ProductDetails.Details == null ? string.Empty : ConvertToRichText(ProductDetails.Details);
            HasDescription = IsProductAvailable && !string.IsNullOrEmpty(Description);
            HasDetails = IsProductAvailable && !string.IsNullOrEmpty(Details);
            FormattedCode = string.Format(Localized["ProductStyleFormat"], ProductDetails.Code);
            SetInitialColor();
            SetInitialSize();
        }

        /// <summary>
        /// Hook for which SKU to show when no SKU code was requested.
        /// </summary>
        protected virtual Sku GetProductSku()
        {
            return ProductDetails.GetDefaultSku();
        }

        protected virtual void SetInitialColor()
        {
            UpdateSelectedColor();
        }

        /// <summary>
        /// Left empty; the base class selects the size through UpdateSelectedSize in OnSkuChanged.
        /// </summary>
        protected virtual void SetInitialSize()
        {
        }

        /// <summary>
        /// The collection extension marks matching entries, and the first selected one becomes
        /// SelectedColor; when none match, SelectedColor becomes null and the following SKU reload
        /// returns early.
        /// </summary>
        protected void SetSelectedColor(string colorName)
        {
            Colors.SetSelected(colorName, CurrentSku?.Color?.Value);
            SelectedColor = Colors?.FirstOrDefault(x => x.IsSelected);
        }

        /// <summary>
        /// Mirrors SetSelectedColor for sizes, matched on the full size text.
        /// </summary>
        protected void SetSelectedSize(string sizeName)
        {
            Sizes.SetSelected(sizeName);
            SelectedSize = Sizes.FirstOrDefault(x => x.IsSelected);
        }

        /// <summary>
        /// Overridable so subclasses can give the main button another action.
        /// </summary>
        protected virtual Command CreateActionCommand()
        {
            return new Command(Action);
        }

        #endregion //Protected Methods

        #region Private Methods

        /// <summary>
        /// UpdateData catches its own errors, so only a failed fetch reaches this catch, which puts
        /// the page into the unavailable state.
        /// </summary>
        private async Task LoadProductDetails()
        {
            try
            {
                await UpdateData(await ProductManager.GetProductDetails(_productCode));
            }
            catch (Exception exception)
            {
                HandleProductLoadException(exception);
            }
        }

        /// <summary>
        /// Wishlist state, details, ensembles and related products are updated in that order; any
        /// failure is only logged, so the page keeps what it had.
        /// </summary>
        private async Task UpdateData(ProductDetails productDetails)
        {
            try
            {
                if (_skuCode != null)
                {
                    UpdateIsInWishlist(_skuCode);
                }
                UpdateProductDetails(productDetails);
                // A null productDetails passes UpdateProductDetails unchanged but throws on Code
                // here, and the catch below logs it.
                _ensembles = (await ProductManager.GetEnsembles(productDetails.Code)).ToList();
                HasEnsemble = _ensembles != null && _ensembles.Any();

                if (_mustRefreshRelatedProducts && _productDetails != null)
                {
                    _mustRefreshRelatedProducts = false;
                    LoadRelatedProducts();
                }
            }
            catch (Exception exception)
            {
                Logging.LogError("unable to update product details data", exception);
            }
        }

        /// <summary>
        /// Nothing changes unless the loaded details report a video; HasVideo becomes true only
        /// when the spec has a PublicId, and the URL is base plus id plus "." plus format, e.g.
        /// "b/" with "x" and "mp4" gives "b/x.mp4".
        /// </summary>
        private async Task UpdateVideoUrl(string code)
        {
            var hasVideo = ProductDetails?.HasVideo ?? false;
            if (!hasVideo) return;

            var videoInfo = await VideoApi.GetVideoResourceSpec(code);
            var baseUrl = StaticConfigurationManager.GetStaticValue("video_base_url");
            _videoUrl = baseUrl + videoInfo?.PublicId + "." + videoInfo?.Format;
            HasVideo = hasVideo && !string.IsNullOrEmpty(videoInfo?.PublicId);
        }

        /// <summary>
        /// Out-of-stock details are never assigned to ProductDetails; the page goes unavailable and
        /// those details get the first shown image as BaseImageUrl. Otherwise the details are
        /// applied, the button is refreshed, and wishlisting needs a SKU with a positive price.
        /// </summary>
        private void UpdateProductDetails(ProductDetails productDetails)
        {
            try
            {
                if (productDetails != null)
                {
                    if (productDetails.IsOutOfStock)
                    {
                        HandleOutOfStockProduct();
                        productDetails.BaseImageUrl = this.ProductImages?.FirstOrDefault()?.ImageUrl;
                    }
                    else
                    {
                        ProductDetails = productDetails;
                        UpdateActionButton();
                        CanAddToWishlist = CurrentSku != null && CurrentSku.Price > 0;
                    }

                    if (_isFirstAppearance)
                    {
                        _isFirstAppearance = false;
                    }
                }
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }

        /// <summary>
        /// The lookup takes the SKU code, or the product code when callers have no SKU.
        /// </summary>
        private void UpdateIsInWishlist(string skuCode)
        {
            IsInWishlist = WishlistManager.IsItemInWishlist(skuCode);
        }

        /// <summary>
        /// Availability is cleared first so HasDescription, computed from it, comes out false; the
        /// same change disables the color picker and hides the action button.
        /// </summary>
        private void HandleOutOfStockProduct()
        {
            IsProductAvailable = false;
            IsBOPISVisible = false;
            HasDescription = IsProductAvailable && !string.IsNullOrEmpty(Description);
        }

        /// <summary>
        /// A not-found product shows the no-longer-available dialog only when no details were ever
        /// loaded and the current tab shows a ProductPage, on the main thread; any other error gets
        /// the generic content message.
        /// </summary>
        private async void HandleProductLoadException(Exception exception)
        {
            try
            {
                HandleOutOfStockProduct();

                if (exception is ProductNotFoundException)
                {
                    Logging.Log($"{exception.Message}: Product code {_productCode}");
                    if (ProductDetails == null && await PageFlowManager.TabbedPage.CurrentPage.GetCurrentPageAsync() is ProductPage)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayProductNoLongerAvailablePage();
                        });
                    }
                }
                else
                {
                    HandleException(Localized["ContentIsNoLongerAvailable"], exception);
                }
            }
            catch (Exception outOfStockException)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], outOfStockException);
            }
        }


        private async Task DisplayProductNoLongerAvailablePage()
        {
            await DialogService.DisplayProductNoLongerAvailableDialog();
        }
        private void UpdateRelatedProducts(IEnumerable<ProductDetails> relatedProducts)
        {
            // Duplicates are dropped through Distinct, and products whose default SKU is missing
            // or has no image are skipped; a null input leaves RelatedProducts null.
            RelatedProducts = relatedProducts != null ? new ObservableCollection<RelatedProductViewModel>(
                relatedProducts
                    .Distinct()
                    .Select(rp =>
                    {
                        var sku = rp.GetDefaultSku();
                        if (sku == null || string.IsNullOrWhiteSpace(sku.Image))
                        {
                            return null;
                        }

                        return new RelatedProductViewModel
                        {
                            ProductCode = rp.Code,
                            Name = rp.Name,
                            IsSale = sku.IsSale,
                            Price = sku.Price,
                            ListPrice = sku.ListPrice,
                            ThumbnailUrl = ImageUrlBuilder.GetThumbnailImageUrl(rp.BaseImageUrl, sku.Image)
                        };
                    }).Where(rpvm => rpvm != null)) : null;

            UpdateRelatedProductsVisibility();
        }

        /// <summary>
        /// The count text passes the count and an "S" suffix unless the count is exactly one, e.g.
        /// 3 gives (3, "S") and 1 gives (1, ""); the section shows only for a non-empty list.
        /// </summary>
        private void UpdateRelatedProductsVisibility()
        {
            RelatedProductsCountText = RelatedProducts != null
                ? string.Format(Localized["Items"], RelatedProducts.Count(), RelatedProducts.Count() == 1 ? "" : "S")
                : string.Empty;
            RelatedProductsVisible = RelatedProducts != null && RelatedProducts.Any();
            MoreToLoveHelpText = $"{Localized["MoreToLove"]} {RelatedProductsCountText}";
        }

        /// <summary>
        /// SKU selection runs only while the product is available: the requested code wins,
        /// otherwise the default; availability then depends on a SKU being found, and setting
        /// CurrentSku runs OnSkuChanged inside this method.
        /// </summary>
        private void OnProductDetailsChanged()
        {
            try
            {
                if (IsProductAvailable)
                {
                    if (!string.IsNullOrEmpty(this._skuCode))
                    {
                        CurrentSku = this.ProductDetails?.Skus?.FirstOrDefault(s => s.Code == _skuCode);
                    }
                    else
                    {
                        CurrentSku = GetProductSku();
                    }

                    IsProductAvailable = CurrentSku != null;
                    // Pickup is offered only for an available product when no bag item is already
                    // tied to a store and the BOPIS flag is on.
                    this.IsBOPISVisible = IsProductAvailable && !BagMgr.MyBag.Items.Any(i => i.Store != null) && FeatureFlagManager.IsUsingBopis;
                    SetAvailableColors();
                }
                SetInitialAttributes();
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadSku"], e);
            }
        }

        /// <summary>
        /// A null SKU zeroes the price and hides availability and pickup; otherwise price, button,
        /// sizes, colors, selected size and stores refresh in that order.
        /// </summary>
        private async void OnSkuChanged(Sku oldSku, Sku newSku)
        {
            if (newSku == null)
            {
                Price = 0;
                IsProductAvailable = false;
                IsBOPISVisible = false;
                return;
            }
            try
            {
                Price = newSku.Price;
                UpdateActionButton();
                SetAvailableSizes();
                SetAvailableColors();
                UpdateSelectedSize();
                await UpdateStores();
                // Gallery and video reload only when the image key changes, so a SKU change that
                // keeps the same Image value leaves them as they were.
                if (oldSku?.Image != newSku?.Image && newSku != null)
                {
                    LoadImages(this.CurrentSku?.Color?.Images?.ToList());
                    await UpdateVideoUrl(newSku.Image);
                }
            }
            catch (Exception e)
            {
                Logging.LogError("Error updating product details", e);
            }
        }

        /// <summary>
        /// Stores are fetched only with location available and a current SKU; otherwise the
        /// previous list stays and only the flags below are recomputed.
        /// </summary>
        private async Task UpdateStores()
        {
            IsLocationAvailable = await LocationManager.IsLocationAvailable();

            if (IsLocationAvailable && CurrentSku != null)
            {
                var stores = await StoreManager.GetStoresForItem(CurrentSku.Code);
                
                Stores = new ObservableCollection<StoreViewModel>(stores.Select(s => new StoreViewModel(s)));

                if (Stores.Any())
                {
                    if (_selectedStore != null)
                    {
                        var selected = Stores.FirstOrDefault(s => s.StoreId == _selectedStore.Id);
                        if (selected != null)
                        {
                            selected.IsSelected = true;
                        }
                        else
                        {
                            SelectFirstStore();
                        }
                    }
                    else
                    {
                        SelectFirstStore();
                    }
                }
            }

            AreStoresAvailable = Stores.Any();
            var permission = await PermissionsService.GetLocationMonitoringStatus();
            IsBOPISPanelOpen = permission == PermissionStatusPref.Allowed ? AreStoresAvailable : PrefsService.GetIsBopisVisible(); // if isLocation = permission granted, check the availabilty of the item
            IsWaitingForLocation = false;
        }

        /// <summary>
        /// Expects a non-empty Stores; both callers check Any first.
        /// </summary>
        private void SelectFirstStore()
        {
            Stores.First().IsSelected = true;
            _selectedStore = Stores.First().Store;
        }

        /// <summary>
        /// Color is the primary criterion and size the secondary one; the old SKU is captured
        /// before the reload so the event can report both.
        /// </summary>
        private async void OnSelectedColorChanged()
        {
            var oldSku = CurrentSku;
            await ReloadCurrentSku(_skuColorFilter, _skuSizeFilter);
            ColorHelpText = $"{Localized["Color"]} {SelectedColor}";
            ItemSkuChanged?.Invoke(this, new SkuChangedEventArgs
            {
                ProductCode = _productCode,
                OldSku = oldSku,
                NewSku = CurrentSku
            });
        }

        private async void OnSelectedSizeChanged()
        {
            var oldSku = CurrentSku;
            // Here size is primary and color secondary, the reverse of the color change handler.
            await ReloadCurrentSku(_skuSizeFilter, _skuColorFilter);
            SizeHelpText = $"{Localized["Size"]} {SelectedSize?.FullSize}";
            ItemSkuChanged?.Invoke(this, new SkuChangedEventArgs
            {
                ProductCode = _productCode,
                OldSku = oldSku,
                NewSku = CurrentSku
            });
        }

        /// <summary>
        /// A null list gives an empty gallery; each item opens the full-screen gallery built from
        /// _productImageUrlList.
        /// </summary>
        protected void LoadImages(IEnumerable<string> imageUrls)
        {
            if (imageUrls != null)
            {
                _productImageUrlList = imageUrls.ToList();
                ObservableCollection<ImageGalleryItemViewModel> productImages = new ObservableCollection<ImageGalleryItemViewModel>();
                foreach (var imageUrl in _productImageUrlList)
                {
                    var imageGalleryItemViewModel = new ImageGalleryItemViewModel
                    {
                        ImageUrl = imageUrl,
                        OpenFullScreenCommand = new Command<string>(OpenImageFullScreen)
                    };
                    productImages.Add(imageGalleryItemViewModel);
                }
                ProductImages = productImages;
            }
            else
            {
                ProductImages = new ObservableCollection<ImageGalleryItemViewModel>();
            }
        }

        /// <summary>
        /// When the product is unavailable the previous color list is kept.
        /// </summary>
        protected void SetAvailableColors()
        {
            if (IsProductAvailable)
            {
                var colors = ColorItemViewModel.GetAvailableColors(ProductDetails, CurrentSku);
                this.Colors = new ObservableCollection<ColorItemViewModel>(colors);
            }
        }

        /// <summary>
        /// Overridable so subclasses can build their own size list for the current SKU.
        /// </summary>
        protected virtual void SetAvailableSizes()
        {
            var sizes = SizeItemViewModel.BuildSizeItems(ProductDetails, CurrentSku);
            Sizes = new ObservableCollection<SizeItemViewModel>(sizes);
        }

        /// <summary>
        /// Runs only when both a color and a size are selected; the matching SKU's details are
        /// fetched before CurrentSku is set, so OnSkuChanged sees details for the new SKU.
        /// </summary>
        private async Task ReloadCurrentSku(Func<Sku, bool> primaryCriteria, Func<Sku, bool> secondaryCriteria)
        {
            if (this.SelectedColor is null || this.SelectedSize is null)
            {
                return;
            }

            var newSku = this.ProductDetails?.Skus?.GetCurrentSku(primaryCriteria, secondaryCriteria);
            try
            {
                IsBusy = true;
                if (newSku != null)
                {
                    this.ProductDetails = await ProductManager.GetProductDetails(newSku.Code);
                    this.CurrentSku = newSku;
                    UpdateIsInWishlist(newSku.Code);
                }
                else
                {
                    AlertService.DisplayAlertAsync(Localized["UnableToLoadSku"], null);
                }
            }
            catch (Exception exception)
            {
                Logging.LogError($"Error reloading sku: {newSku}", exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A SKU without a color leaves the color selection untouched.
        /// </summary>
        private void UpdateSelectedColor()
        {
            if (CurrentSku?.Color != null)
            {
                SetSelectedColor(CurrentSku.Color.Value);
            }
        }

        /// <summary>
        /// Matches on FullSize, the same text shown in SizeHelpText.
        /// </summary>
        protected void UpdateSelectedSize()
        {
            if (CurrentSku != null)
            {
                SetSelectedSize(CurrentSku.FullSize);
            }
        }

        private async void OpenImageFullScreen(string imageUrl)
        {
            try
            {
                // The gallery opens on CurrentImageIndex and receives every URL of the current
                // gallery.
                await NavService.PresentImageGalleryPage(_productImageUrlList, CurrentImageIndex, true);
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }

        /// <summary>
        /// Enabled when the product is coming soon or sellable and the SKU is orderable with a
        /// positive price; e.g. a coming-soon, orderable SKU priced 0 stays disabled.
        /// </summary>
        private void UpdateActionButton()
        {
            ActionButtonEnabled = (ProductDetails.IsComingSoon || ProductDetails.IsSellable) && CurrentSku != null
                                  && CurrentSku.IsOrderable && CurrentSku.Price > 0;
            ActionButtonText = ProductDetails.IsComingSoon ? Localized["NotifyMe"] : Localized["AddToMyBag"];
        }

        /// <summary>
        /// Coming-soon products go to the notify flow; all others are added to the bag.
        /// </summary>
        private async void Action()
        {
            if (ProductDetails.IsComingSoon)
            {
                await NotifyMe();
            }
            else
            {
                await AddToBag();
            }
        }

        /// <summary>
        /// Elapsed time for the whole add, including the message, is written to the log.
        /// </summary>
        private async Task AddToBag()
        {
            DateTime start = DateTime.Now;
            if (await AddToBagInternal())
            {
                IsBOPISVisible = false;
                await ShowAddedToBagMessage();
            }
            TimeSpan span = DateTime.Now - start;
            Logging.Log($"Add bag item time: {span}");
        }

        private async Task NotifyMe()
        {
            try
            {
                // Throws when the current SKU's color has no variation group, because
                // FirstOrDefault then returns null; the failure is reported to the shopper.
                await PageFlowManager.DoNotifyMe(ProductDetails.VariationGroups.FirstOrDefault(vg => vg.Color == CurrentSku.Color.Code).Code);
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }

        /// <summary>
        /// Without details or a SKU it returns false and leaves the button alone; otherwise the
        /// button is disabled while working, and finally recomputes it and clears the location
        /// wait.
        /// </summary>
        private async Task<bool> AddToBagInternal(Store store = null)
        {
            if (ProductDetails == null || CurrentSku == null)
            {
                return false;
            }
            
            ActionButtonEnabled = false;

            try
            {
                var newItem = new BagItem
                {
                    ProductName = ProductDetails.Name,
                    SkuCode = CurrentSku.Code,
                    Quantity = 1,
                    Price = CurrentSku.Price,
                    Store = store
                };

                // The item is added unless the shopper is logged in and the bag manager reports
                // the store item out of stock; in that case stores refresh, an alert shows and
                // false is returned.
                var isLoggedIn = await UserMgr.IsLoggedIn();
                if (isLoggedIn)
                {
                    isLoggedIn = await BagMgr.IsBopisItemOutOfStock(newItem);
                }

                if (isLoggedIn)
                {
                    await UpdateStores();
                    // The literal text is used when the localized lookup returns null.
                    await AlertService.DisplayAlertAsync(Localized["TheRequestedItemIsNoLongerAvailable"] ?? "Item requested is no longer available at this location.", null);
                }
                else
                {
                    await BagMgr.AddToBag(newItem);
                    AnalyticsTracker.TrackAddToBag(newItem, CurrentSku);
                    return true;
                }
            }
            catch (ProductNotAvailableException e)
            {
                // Stock errors show the exception's own message rather than the generic add
                // failure.
                Logging.LogError($"not enough stock for item {CurrentSku?.Code ?? "null sku"} ", e);
                HandleException(e.Message, e);
            }
            catch (Exception e)
            {
                Logging.LogError($"Error adding bag item {CurrentSku?.Code ?? "null sku"} ", e);
                HandleException(Localized["UnableToAddProductToBag"], e);
            }
            finally
            {
                UpdateActionButton();
                IsWaitingForLocation = false;
            }

            return false;
        }

        private async Task ShowAddedToBagMessage()
        {
            await NavService.ShowMessage(Localized["AddedToBag"], Images.BAG_WHITE);
        }

        private async void OpenRelatedProduct(string code)
        {
            try
            {
                var relatedProduct = this.RelatedProducts.FirstOrDefault(rpvm => rpvm.ProductCode == code);
                if (relatedProduct != null)
                {
                    RelatedProducts.IndexOf(relatedProduct);
                }
                // The new page model carries only the code, so it loads its own details when
                // initialized.
                await NavService.PresentProductPage(new ProductPageViewModel(code));
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }


        private async void StyleIt()
        {
            // With no ensembles the command does nothing.
            if (_ensembles.Any())
            {
                var ensemble = _ensembles.Last();
                await NavService.PresentEnsemblePage(ensemble.Id.ToString());
            }
        }

        private async void ViewSizeChart()
        {
            try
            {
                await NavService.ShowSizeChartPage();
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }

        private async void ShowVideo()
        {
            try
            {
                // The URL is whatever UpdateVideoUrl last built for the current image.
                await NavService.ShowVideoPage(_videoUrl, ProductDetails.Name);
            }
            catch (Exception exception)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], exception);
            }
        }

        /// <summary>
        /// Exactly the tapped store, matched by reference, ends up selected, and it is remembered
        /// for ReserveNow and later refreshes.
        /// </summary>
        private void SelectStore(StoreViewModel viewModel)
        {
            foreach (var item in Stores)
            {
                item.IsSelected = item == viewModel;
            }

            _selectedStore = viewModel.Store;
        }

        private async void ShareProduct()
        {
            // Sharing needs loaded details; before that the command does nothing.
            if (ProductDetails != null)
            {
                await WebUtil.ShareProduct(ProductDetails);
                AnalyticsTracker.TrackShared("Product", ProductDetails.Code);
            }
        }

        /// <summary>
        /// The direction comes from the flag before any await; adding stores the manager's result,
        /// while removing stores its negation, so a successful removal gives false and a failed one
        /// keeps true.
        /// </summary>
        private async void ToggleInWishlist()
        {
            var adding = !IsInWishlist;
            try
            {
                var skuCode = CurrentSku == null ? _productCode : CurrentSku.Code;
                if (adding)
                {
                    IsInWishlist = await WishlistManager.AddProductToWishlist(skuCode, CurrentSku, true);
                }
                else
                {
                    IsInWishlist = !await WishlistManager.RemoveSkuFromWishlist(skuCode, true);
                }
            }
            catch (Exception exception)
            {
                App.HandleException(Localized[adding ? "UnableToAddProductToWishlist" : "UnableToRemoveProductFromWishlist" ], exception);
            }
        }

        /// <summary>
        /// Each location change refetches stores for the current SKU.
        /// </summary>
        private async void OnLocationChanged(Application application)
        {
            await UpdateStores();
        }

        private void OnLocationStatusChanged(Application application, PermissionStatusPref permission)
        {
            // Granting permission shows the waiting state until UpdateStores clears it.
            if(permission == PermissionStatusPref.Allowed)
            {
                IsWaitingForLocation = true;
            }
        }

        /// <summary>
        /// Leading pipes and then whitespace are trimmed before the separators are rewritten, so "|
        /// A|B" becomes "A|B" first, and the whole result is wrapped in one outer LI pair.
        /// </summary>
        private string ConvertToRichText(string text)
        {
            const string li = "<LI>";
            const string cli = "</LI>";

            return li + text.TrimStart('|').TrimStart().ReplaceWith("|", cli + li, StringComparison.Ordinal) + cli;
        }

        #endregion //Private Methods
        
        /// <summary>
        /// Fixed name given through the base page model's ScreenName.
        /// </summary>
        protected override string ScreenName => "Product Details Page";
    }
}
