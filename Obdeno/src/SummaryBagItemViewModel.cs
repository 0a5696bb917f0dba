using System;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// One bag line on the checkout summary. Name, quantity and price come from the bag item;
    /// image, colour and size arrive once the SKU's product details have loaded.
    /// </summary>
    public class SummaryBagItemViewModel : ViewModelBase
    {
        private string _image;
        private string _color;
        private string _size;

        public SummaryBagItemViewModel(BagItem bagItem)
        {
            BagItem = bagItem;
            LoadProductDetails();
        }

        public BagItem BagItem { get; private set; }

        public string ProductName => BagItem.ProductName;

        public int Quantity => BagItem.Quantity;

        public decimal Price => BagItem.Price;

        public bool IsGift => BagItem.IsGift;

        public bool IsBopis => BagItem.Store != null;

        public string StoreName => BagItem.Store?.Name;

        public string Image
        {
            get => _image;
            private set => SetProperty(ref _image, value);
        }

        public string Color
        {
            get => _color;
            private set => SetProperty(ref _color, value);
        }

        public string Size
        {
            get => _size;
            private set => SetProperty(ref _size, value);
        }

        /// <summary>
        /// A failed lookup is only logged; the line then shows without image, colour and size.
        /// </summary>
        private async void LoadProductDetails()
        {
            try
            {
                var productDetails = await ProductManager.GetProductDetails(BagItem.SkuCode);
                var sku = productDetails.Skus?.FirstOrDefault(s => s.Code == BagItem.SkuCode);
                if (sku != null)
                {
                    Image = ImageUrlBuilder.GetThumbnailImageUrl(productDetails.BaseImageUrl, sku.Image);
                    Color = sku.Color?.Value;
                    Size = sku.FullSize;
                }
            }
            catch (Exception e)
            {
                Logging.LogError($"error loading summary item {BagItem.SkuCode}", e);
            }
        }
    }
}
