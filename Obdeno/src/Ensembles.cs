/*
 * Groups products under one name and image. Each EnsembleProduct wraps a ProductDetails with its
 * own image and an EnsembleItemCount.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public class EnsembleDetails
    {
        public IEnumerable<EnsembleProduct> Products { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }

    public class EnsembleProduct
    {
        public string Image { get; set; }
        public ProductDetails Product { get; set; }
        public int EnsembleItemCount { get; set; }
    }
}
