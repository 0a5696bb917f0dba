/*
 * Backs one line in the bag, copied from a BagItem, and lets the user change its size, color or
 * gift choice. The size and color pickers call SizeChanged or ColorChanged for each pick. These
 * keep Color, Size, Image and the filtered color list in line with Skus. The bag itself is only
 * updated when the sheet is dismissed. The gift picker and OnItemSkuChanged update the bag
 * directly. Every update goes through EditItem, which sends a BagItem with the new SkuCode and the
 * old code to BagManager. The owning page's busy flag is raised around each update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class MyBagItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private IActionSheetService ActionSheetService => AppContainer.Resolve<IActionSheetService>();
        private string _productName;
        private string _color;
        private string _size;
        private string _sizeHelpText;
        private string _colorHelpText;
        private string _quantityHelpText;
        private string _helpText;
        private int _quantity;
        private decimal _price;
        private string _image;
        private IEnumerable<Sku> _skus;
        private bool _hasMoreThanOneColor;
        /// <summary>
        /// Set by SizeChanged and ColorChanged so that ActionSheetDismissed knows a pick was made
        /// and the bag must be updated.
        /// </summary>
        private bool _sizeChanged;
        private bool _colorChanged;
        /// <summary>
        /// A deferred LINQ query, so each enumeration reads Skus and Size as they are at that
        /// moment.
        /// </summary>
        private IEnumerable<ColorItemViewModel> _filteredColors;
        /// <summary>
        /// Held weakly so this item does not by itself keep the bag page alive; SetIsBusy does
        /// nothing once the page is gone.
        /// </summary>
        private readonly WeakReference<PageViewModel> _bagPageViewModel;
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        public MyBagItemViewModel(BagItem bagItem, PageViewModel bagPageViewModel)
        {
            _bagPageViewModel = new WeakReference<PageViewModel>(bagPageViewModel);
            GWPLineItem = bagItem.GWPLineItem;
            ProductName = bagItem.ProductName;
            Id = bagItem.Id;
            SkuCode = bagItem.SkuCode;
            Quantity = bagItem.Quantity;
            Price = bagItem.Price;
            SizeHelpText = Localized["Size"] + " " + Size;
            ColorHelpText = Localized["Color"] + " " + Color;
            QuantityHelpText = $"{Localized["Quantity"]} {Quantity}";
            HelpText = ProductName + " " + ColorHelpText + " " + SizeHelpText + " " + QuantityHelpText + " " + Localized["Price"] + " " + Price.ToString("c");
            IsGift = bagItem.IsGift;
            // Evaluated against Skus as it stands when the constructor runs; the property has a
            // public setter for later changes.
            IsOutOfStock = Skus == null || !Skus.Any();
            Store = bagItem.Store;
            IsGiftCard = bagItem.IsGiftCard;
            // Gift lines and gift card lines cannot have their options changed.
            IsOptionsEnabled = !IsGift && !IsGiftCard;
        }

        public string Code { get; set; }

        public ProductDetails ProductDetails { get; set; }

        public IEnumerable<ProductDetails> GWPChoices { get; set; }

        public bool IsBopis => Store != null;

        public GWPLineItem GWPLineItem { get; private set; }

        public string HelpText
        {
            get => _helpText;
            set => SetProperty(ref _helpText, value);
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

        public string QuantityHelpText
        {
            get => _quantityHelpText;
            set => SetProperty(ref _quantityHelpText, value);
        }

        public string ProductName
        {
            get => _productName;
            set => SetProperty(ref _productName, value);
        }

        public string StoreName => Store?.Name;

        public string SkuCode { get; private set; }

        public string Id { get; set; }

        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public Store Store { get; private set; }

        public string Size
        {
            get => _size;
            // Written by hand instead of using SetProperty so the filtered colors are recomputed
            // only when the size really changes.
            set
            {
                if (_size != value)
                {
                    _size = value;
                    RaisePropertyChanged("Size");
                    SetFilteredColors();
                }
            }
        }

        public decimal Price
        {
            get => _price;
            set => SetProperty(ref _price, value);
        }

        public string Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public bool IsOutOfStock { get; set; }

        public bool IsGift { get; private set; }

        public bool IsGiftCard { get; private set; }

        public bool IsOptionsEnabled { get; set; }

        public IEnumerable<Sku> Skus
        {
            get => _skus;
            set => SetProperty(ref _skus, value);
        }

        public bool HasMoreThanOneColor
        {
            get => _hasMoreThanOneColor;
            set => SetProperty(ref _hasMoreThanOneColor, value);
        }

        /// <summary>
        /// Needs more than one choice item, since a single choice leaves nothing to pick; this also
        /// gates ProductTappedCommand.
        /// </summary>
        public bool HasGWPChoices => GWPLineItem?.GWPChoiceItems != null && GWPLineItem.GWPChoiceItems.Count() > 1;

        /// <summary>
        /// A new command is built on each get.
        /// </summary>
        public ICommand SizeTappedCommand => new Command(OpenSizePicker);

        public ICommand ColorTappedCommand => new Command(OpenColorPicker);

        public ICommand ProductTappedCommand => new Command(OpenProductPicker, () => HasGWPChoices);

        public BagItem ToBagItem()
        {
            return new BagItem
            {
                ProductName = ProductName,
                Id = Id,
                SkuCode = SkuCode,
                Quantity = Quantity,
                Price = Price,
                Store = Store,
                IsGift = IsGift,
                GWPLineItem = GWPLineItem,
                IsGiftCard = IsGiftCard
            };
        }

        private void SetIsBusy(bool isBusy)
        {
            if (_bagPageViewModel.TryGetTarget(out PageViewModel pageViewmodel))
            {
                pageViewmodel.IsBusy = isBusy;
            }
        }

        /// <summary>
        /// async void, so any exception that escapes would not reach a caller; the try block logs
        /// it instead. Gift lines and lines with a Store return early.
        /// </summary>
        private async void OpenSizePicker()
        {
            if (IsGift || Store != null) return;

            if (IsOutOfStock)
            {
                await AlertService.DisplayAlertAsync(Localized["ThisProductIsCurrentlyUnavailable"], null);
                return;
            }

            try
            {
                // The current SKU lets the size list mark the size that is selected now.
                var currentSku = _skus.FirstOrDefault(s => s.Code == SkuCode);
                var sizeItems = SizeItemViewModel.BuildSizeItems(ProductDetails, currentSku);
                await ActionSheetService.DisplaySizeActionSheet(sizeItems, i => SizeChanged(i), Localized["Size"], ActionSheetDismissed);
            }
            catch (Exception e)
            {
                Logging.LogError("exception opening My Bag size poicker", e);
            }
        }

        private void SetFilteredColors()
        {
            try
            {
                // If Skus is null, currentSku is null; the Where below throws, and the catch logs
                // the error.
                var currentSku = Skus?.FirstOrDefault(s => s.Code == SkuCode);
                var availableColors = ColorItemViewModel.GetAvailableColors(ProductDetails, currentSku);
                // Keeps only colors that have a SKU in the current Size. Example: with M in Red
                // and Blue and L only in Red, choosing L leaves one color, so HasMoreThanOneColor
                // becomes false.
                _filteredColors = availableColors.Where(c => Skus.Any(s => s.Color.Value == c.Value && s.FullSize == Size));
                HasMoreThanOneColor = _filteredColors.Count() > 1;
            }
            catch (Exception e)
            {
                Logging.LogError("Exception setting My Bag filtered colors", e);
            }
        }

        private async void OpenColorPicker()
        {
            // Without at least two colors for this size, or for a line with a Store, no sheet is
            // shown.
            if (!HasMoreThanOneColor || Store != null) return;

            if (IsOutOfStock)
            {
                await AlertService.DisplayAlertAsync(Localized["ThisProductIsCurrentlyUnavailable"], null);
                return;
            }

            try
            {
                _filteredColors.SetSelected(Color, null);
                await ActionSheetService.DisplayColorActionSheet(_filteredColors, i => ColorChanged(i), Localized["Color"], ActionSheetDismissed);
            }
            catch (Exception e)
            {
                Logging.LogError("exception opening My Bag color picker", e);
            }
        }

        private async void OpenProductPicker()
        {
            if (GWPChoices != null)
            {
                // Each choice is selected when its code equals SkuCode and enabled only when its
                // StockLevel is above zero; GWPChanged receives the pick.
                await ActionSheetService.DisplayProductActionSheet(GWPChoices.Select(gc => new ProductItemViewModel
                {
                    Code = gc.Code,
                    ImageSource = GetImageUrl(gc),
                    Value = gc.Name,
                    IsSelected = gc.Code == SkuCode,
                    IsEnabled = gc.StockLevel > 0
                }), GWPChanged, Localized["ChooseAGift"]);
            }
        }

        internal static string GetImageUrl(ProductDetails productDetails)
        {
            // Uses the image of the SKU whose code equals the product's own code; if there is
            // none, the URL ends at the fixed path segment with no image name.
            var sku = productDetails.Skus?.FirstOrDefault(s => s.Code == productDetails.Code);
            return $"{productDetails.BaseImageUrl}upload/f_auto,q_auto/NA/Style/ECOMM/{sku?.Image}";
        }

        /// <summary>
        /// Runs for each pick while the sheet is open; the bag is only updated later, in
        /// ActionSheetDismissed.
        /// </summary>
        private void SizeChanged(SizeItemViewModel newSize)
        {
            Size = newSize.FullSize;
            // If the current color has no SKU in the new size, the first SKU of that size,
            // compared case-insensitively, supplies the new color and image. Example: Red M
            // becomes Blue L when no Red L exists.
            var sku = Skus.FirstOrDefault(s => s.IsSameItem(Color, Size));
            if (sku == null)
            {
                sku = Skus.FirstOrDefault(s => s.FullSize.Equals(Size, StringComparison.OrdinalIgnoreCase));
                Color = sku.Color.Value;
                Image = sku.Image;
            }

            // Recomputed here as well, since Color may have changed after the Size setter already
            // ran it.
            SetFilteredColors();
            _sizeChanged = true;
        }

        private void ColorChanged(ColorItemViewModel newColor)
        {
            // Assigning Size below runs the Size setter, which recomputes the filtered colors.
            Color = newColor.Value;
            Image = newColor.ImageSource;
            if (Skus != null && Skus.Any())
            {
                var sku = Skus?.FirstOrDefault(s => s.IsSameItem(Color, Size));
                if (sku == null)
                {
                    // No SKU has this color in the current size, so the size moves to the first
                    // SKU of the chosen color, compared case-insensitively.
                    sku = Skus.FirstOrDefault(s => s.Color.Value.Equals(Color, StringComparison.OrdinalIgnoreCase));
                    Size = sku.FullSize;
                }
            }

            _colorChanged = true;
        }

        private async void GWPChanged(ProductItemViewModel newGWP)
        {
            // Picking the gift that is already set does nothing.
            if (newGWP?.Code != SkuCode)
            {
                SetIsBusy(true);
                try
                {
                    // SkuCode is switched before EditItem because ToBagItem reads it; the old code
                    // tells BagManager which line to replace.
                    var oldSku = SkuCode;
                    SkuCode = newGWP.Code;
                    await EditItem(oldSku);
                }
                finally
                {
                    SetIsBusy(false);
                }
            }
        }

        private async void ActionSheetDismissed(object sender, EventArgs e)
        {
            if (_sizeChanged || _colorChanged)
            {
                // Commits only when a size or color was picked and the pair Color and Size matches
                // a SKU; otherwise the bag is left as it is.
                var sku = Skus.FirstOrDefault(s => s.IsSameItem(Color, Size));
                if (sku != null)
                {
                    SetIsBusy(true);
                    try
                    {
                        var oldSku = SkuCode;
                        SkuCode = sku.Code;
                        await EditItem(oldSku);
                    }
                    finally
                    {
                        SetIsBusy(false);
                    }   
                }
            }
        }

        public async void OnItemSkuChanged(object sender, SkuChangedEventArgs args)
        {
            try
            {
                // Acts only when the code really changed, the bag holds a line with the old code,
                // and this line has no Store.
                if(args.OldSku.Code != args.NewSku.Code && (BagMgr.MyBag.Items?.FirstOrDefault(i => i.SkuCode == args.OldSku.Code && Store == null) is BagItem bagItem))
                {
                    SetIsBusy(true);
                    try
                    {
                        // Size is replayed before color because the color is looked up in
                        // _filteredColors, which depends on the current Size.
                        if (args.NewSku?.Size?.Value != args.OldSku?.Size?.Value)
                        {
                            var sizeItems = SizeItemViewModel.BuildSizeItems(ProductDetails, args.NewSku);
                            var sizeItem = sizeItems?.FirstOrDefault(s => s.Value == args.NewSku.Size.Value);
                            SizeChanged(sizeItem);
                        }

                        if (args.NewSku.Color.Value != args.OldSku.Color.Value)
                        {
                            var colorItem = _filteredColors.FirstOrDefault(fc => fc.Value == args.NewSku.Color.Value);
                            ColorChanged(colorItem);
                        }

                        // Set after the replayed changes, so EditItem sends the new code together
                        // with the updated color and size.
                        SkuCode = args.NewSku.Code;
                        await EditItem(args.OldSku.Code);
                    }
                    finally
                    {
                        SetIsBusy(false);
                    }
                }
            }
            catch(Exception e)
            {
                Logging.LogError("Error changing sku", e);
            }
        }

        /// <summary>
        /// The parameter is the SKU code the line had before the edit.
        /// </summary>
        private async Task EditItem(string sku)
        {
            try
            {
                await BagMgr.EditBagItem(ToBagItem(), sku);
            }
            catch(ProductNotAvailableException e)
            {
                Logging.LogError($"not enough stock for item {sku} ", e);
                // A stock failure is shown to the user; any other failure is only logged.
                await AlertService.DisplayAlertAsync(e.Message, null);
            }
            catch (Exception e)
            {
                Logging.LogError("unkown error editing bag", e);
            }
        }
    }
}
