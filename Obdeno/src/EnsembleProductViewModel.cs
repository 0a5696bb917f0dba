/*
 * Wraps one outfit product for a row of the ensemble page. The size items are built once from the
 * product and its default SKU. Each item's IsSelected change is relayed as a SelectedSize change,
 * so the row follows what the size sheet marks. AddToBag turns the selected size back into a SKU
 * of the default colour and hands a one-unit bag item to BagManager, then records analytics and
 * shows a confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// One product of an outfit (EnsemblePage): its name, image and price, a size chosen on the
    /// ensemble size sheet (sizes of the product's default colour; the default SKU's size to
    /// start with), and adding that SKU to the bag.
    /// </summary>
    public class EnsembleProductViewModel : ViewModelBase
    {
        private readonly EnsembleProduct _product;
        private readonly Sku _defaultSku;

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private IActionSheetService ActionSheetService => AppContainer.Resolve<IActionSheetService>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public EnsembleProductViewModel(EnsembleProduct product)
        {
            _product = product;
            // The default SKU decides both the colour whose sizes are offered and the shown price;
            // without one, Sizes is empty and Price is 0.
            _defaultSku = product.Product.GetDefaultSku();
            // Materialised, so the selection the sheet marks on the items is kept.
            Sizes = _defaultSku == null
                ? new List<SizeItemViewModel>()
                : SizeItemViewModel.BuildSizeItems(product.Product, _defaultSku).ToList();

            // Sizes is get-only and set only in the constructor, so these handlers are attached
            // once for the same items the sheet later marks.
            foreach (var size in Sizes)
                size.PropertyChanged += OnSizePropertyChanged;
        }

        public string Name => _product.Product.Name;

        public string Image => _product.Image;

        public decimal Price => _defaultSku?.Price ?? 0;

        public List<SizeItemViewModel> Sizes { get; }

        /// <summary>
        /// Returns the first item marked selected, or null when none is.
        /// </summary>
        public SizeItemViewModel SelectedSize => Sizes.FirstOrDefault(s => s.IsSelected);

        /// <summary>
        /// A new Command is created on every read of this property, and likewise for
        /// AddToBagCommand.
        /// </summary>
        public ICommand SelectSizeCommand => new Command(SelectSize);

        public ICommand AddToBagCommand => new Command(AddToBag);

        private void OnSizePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SizeItemViewModel.IsSelected))
                RaisePropertyChanged(nameof(SelectedSize));
        }

        private async void SelectSize()
        {
            try
            {
                await ActionSheetService.DisplayEnsembleProductActionSheet(Sizes, _product);
            }
            catch (Exception e)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        private async void AddToBag()
        {
            // Finds the SKU with the default SKU's colour and the selected item's FullSize; with
            // no selection, no SKU list or no match, nothing is added.
            var sku = SelectedSize == null ? null : _product.Product.Skus?.FirstOrDefault(s => s.IsSameItem(_defaultSku.Color?.Value, SelectedSize.FullSize));
            if (sku == null)
                return;

            try
            {
                // The price comes from the matched SKU, which can differ from the row's Price,
                // since that is read from the default SKU.
                var bagItem = new BagItem
                {
                    ProductName = Name,
                    SkuCode = sku.Code,
                    Quantity = 1,
                    Price = sku.Price
                };
                await BagMgr.AddToBag(bagItem);
                // Tracked only after AddToBag completes, so a failed add is never recorded.
                AnalyticsTracker.TrackAddToBag(bagItem, sku);
                await NavService.ShowMessage(Localized["AddedToBag"], Images.BAG_WHITE);
            }
            catch (ProductNotAvailableException e)
            {
                // An unavailable product shows the exception's own message instead of the generic
                // text.
                App.HandleException(e.Message, e);
            }
            catch (Exception e)
            {
                App.HandleException(Localized["UnableToAddProductToBag"], e);
            }
        }
    }
}
