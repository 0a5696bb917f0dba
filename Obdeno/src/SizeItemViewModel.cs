/*
 * Represents one size choice in an action sheet, optionally paired with a dimension, and builds
 * the full set of choices for a product and its current SKU. FullSize is the label used for
 * display, equality and hashing. BuildSizeItems makes one item per size, or one per size and
 * dimension pair. An item is enabled when some orderable SKU has that size, dimension and the
 * current SKU's color.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    public class SizeItemViewModel : ActionSheetItemViewModel
    {
        string _fullSize;
        public string Dimension { get; set; }

        public string FullSize
        {
            get
            {
                // Computed on first read and cached, so Value and Dimension must be set before it
                // is read. For example, "32" with "30" gives "32x30", and "32" with a blank
                // dimension gives "32".
                if (_fullSize == null)
                    _fullSize = (string.IsNullOrWhiteSpace(Dimension)) ? Value : $"{Value}x{Dimension}";
                return _fullSize;
            }
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // this one.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            var sizeVm = (SizeItemViewModel)obj;

            return FullSize == sizeVm.FullSize && IsEnabled == sizeVm.IsEnabled;
        }

        public override int GetHashCode()
        {
            // Only FullSize is hashed; Equals also checks IsEnabled, which stays consistent
            // because equal items always share FullSize.
            return FullSize?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return FullSize;
        }

        public static IEnumerable<SizeItemViewModel> BuildSizeItems(ProductDetails productDetails, Sku currentSku)
        {
            if (!productDetails.Dimensions.Any())
            {
                // Without dimensions there is one item per size, and it is selected when it
                // matches the current SKU's size.
                return productDetails.Sizes.Select(s => new SizeItemViewModel
                {
                    Value = s.Value,
                    IsEnabled = productDetails.Skus.Any(sku => sku.Size.Value == s.Value
                                                            && sku.Color.Value == currentSku.Color.Value
                                                            && sku.IsOrderable),
                    IsSelected = currentSku.Size.Value == s.Value
                });
            }

            // Produces the size by dimension cross product in size-major order, so 3 sizes and 2
            // dimensions give 6 items. The query is deferred, so every enumeration creates new
            // item instances.
            return productDetails.Sizes.SelectMany(s => productDetails.Dimensions.Select(d => new SizeItemViewModel
            {
                Value = s.Value,
                Dimension = d.Value,
                IsEnabled = productDetails.Skus.Any(sku => sku.Size.Value == s.Value
                                                        && sku.Dimension.Value == d.Value
                                                        && sku.Color.Value == currentSku.Color.Value
                                                        && sku.IsOrderable),
                IsSelected = currentSku.Size.Value == s.Value && currentSku.Dimension.Value == d.Value
            }));
        }
    }
}
