/*
 * Builds the color choices for a product's action sheet from its details and the current SKU. It
 * also gives them value equality, so two separately built lists can be compared item by item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    public class ColorItemViewModel : ActionSheetItemViewModel
    {
        public string ImageSource { get; set; }
        public string ColorSource { get; set; }

        public static IEnumerable<ColorItemViewModel> GetAvailableColors(ProductDetails productDetails, 
            Sku currentSku)
        {
            // Null details or a null color list yield an empty sequence. A color is selected when
            // it matches the current SKU's color. It is enabled when there is no current SKU, or
            // when some orderable SKU has that color in the current SKU's size. For example, red
            // is disabled if the only red SKU in the current size is not orderable.
            return productDetails?.Colors?.Select(c => new ColorItemViewModel
            {
                ImageSource = c.Images?.FirstOrDefault(),
                ColorSource = c.Swatches?.FirstOrDefault(),
                Value = c.Value,
                IsSelected = currentSku?.Color != null && currentSku.Color.Value == c.Value,
                IsEnabled = currentSku == null || 
                            productDetails.Skus.Any(s => s.Color?.Value == c.Value && s.Size?.Value == currentSku.Size?.Value && s.IsOrderable)
            }) ?? Enumerable.Empty<ColorItemViewModel>();
        }

        public override bool Equals(object obj)
        {
            // Because the types are compared exactly, an instance of a subclass never equals a
            // ColorItemViewModel.
            if (obj == null || GetType() != obj.GetType()) 
                return false;

            var o = (ColorItemViewModel)obj;
            return ImageSource == o.ImageSource &&
                   ColorSource == o.ColorSource &&
                   Value == o.Value &&
                   IsEnabled == o.IsEnabled &&
                   IsSelected == o.IsSelected;
        }

        public override int GetHashCode()
        {
            // The ?? operator binds looser than + and *, so a null member resets the running hash
            // to 0 and a null Value makes the whole hash 0. Only the three strings feed the hash,
            // so items that are equal under Equals still hash alike.
            return ((((17 * 23 + ImageSource?.GetHashCode() ?? 0) * 23) + ColorSource?.GetHashCode() ?? 0) * 23) + Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
