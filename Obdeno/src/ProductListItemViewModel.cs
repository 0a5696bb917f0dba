/*
 * Wraps one product for a list row, built either from detailed product data and its default SKU or
 * from a lighter product summary. The detail constructor takes image, prices, sale flag and SKU
 * from the default SKU and marks the item out of stock when there is none. The summary constructor
 * copies prices directly and trims the thumbnail URL after its '?'. Equality compares code and
 * name, and compares SKU codes only when both items have one. GetSku later fetches full details
 * and picks the SKU whose image matches the last path segment of Image, or the default SKU when
 * there is no Image.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using System.Linq;

namespace Obdeno
{
    public class ProductListItemViewModel : ViewModelBase
    {
        private string _code;
        private string _name;
        private decimal _price;
        private decimal _listPrice;
        private bool _isSale;
        private string _image;
        private bool _isInWishlist;
        private bool _isOutOfStock;
        private bool _isEnsemble;

        /// <summary>
        /// Resolved from the container on every access rather than stored.
        /// </summary>
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public ProductListItemViewModel()
        {
            // Starts Image as empty rather than null, so GetSku on such an item looks for a SKU
            // whose image is the empty string.
            _image = string.Empty;
        }

        public ProductListItemViewModel(ProductDetails productDetails, string image)
        {
            Code = productDetails.Code;
            Name = productDetails.Name;

            var currentSku = productDetails.GetDefaultSku();
            // Without a default SKU, Price, ListPrice and IsSale keep their defaults of 0 and
            // false, and Sku stays null.
            if (currentSku != null)
            {
                Image = ImageUrlBuilder.GetThumbnailImageUrl(productDetails.BaseImageUrl, currentSku.Image);
                Price = currentSku.Price;
                ListPrice = currentSku.ListPrice;
                IsSale = currentSku.IsSale;
                Sku = currentSku;
            }
            else if (image != null)
            {
                // The caller's image is used only when there is no default SKU; if that is also
                // null, Image stays null.
                Image = ImageUrlBuilder.GetThumbnailImageUrl(productDetails.BaseImageUrl, image);
            }

            // Sku is assigned only in the default-SKU branch, so this is true exactly when
            // GetDefaultSku returned null.
            IsOutOfStock = Sku == null;
        }

        public ProductListItemViewModel(Product product)
        {
            Code = product.Code;
            Name = product.Name;
            // Any non-null EnsembleId, even an empty one, marks the item as an ensemble.
            IsEnsemble = product.EnsembleId!=null ;
            EnsembleID = product.EnsembleId;
            Price = product.Price;
            ListPrice = product.ListPrice;
            IsSale = product.IsSale;

            //strip image off of query params
            var thumbUrl = product.ThumbnailUrl;
            if (thumbUrl != null)
            {
                var queryStart = thumbUrl.IndexOf("?", StringComparison.OrdinalIgnoreCase);
                // A '?' at index 0 or no '?' at all leaves the URL unchanged. For example,
                // "a/b.jpg?w=100" has its '?' at 7, and Substring(0, 8) gives "a/b.jpg?".
                if (queryStart > 0)
                {
                    thumbUrl = thumbUrl.Substring(0,queryStart + 1); //+1 to keep the ? in there
                }
            }
                
            Image = thumbUrl;
            
        }

        /// <summary>
        /// Builds a new Command on each read of the property.
        /// </summary>
        public ICommand EnsembleItemTappedCommand => new Command(EnsembleItemTapped);

        public Sku Sku { get; private set; }
        /// <summary>
        /// Null whenever the item was built without a SKU.
        /// </summary>
        public string SkuCode => Sku?.Code;
        public string EnsembleID { get; private set; }
 
        public string Code
        {
            get => _code;
            set
            {
                SetProperty(ref _code, value);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string HelpText
        {
            get
            {
                // Prices are formatted with "c", so the currency symbol and separators follow the
                // current culture.
                if (IsSale)
                    return $"{Name} {Localized["Originally"]} {ListPrice.ToString("c")} {Localized["Now"]} {Price.ToString("c")}";
                else
                    return $"{Name} {Price.ToString("c")}";
            }
        }

        public decimal Price
        {
            get => _price;
            set
            {
                SetProperty(ref _price, value);
            }
        }

        public decimal ListPrice
        {
            get => _listPrice;
            set
            {
                SetProperty(ref _listPrice, value);
            }
        }

        public bool IsSale
        {
            get => _isSale;
            set
            {
                SetProperty(ref _isSale, value);
            }
        }

        public string Image
        {
            get => _image;
            set
            {
                SetProperty(ref _image, value);
            }
        }

        public bool IsInWishlist
        {
            get => _isInWishlist;
            set
            {
                SetProperty(ref _isInWishlist, value);
            }
        }

        public bool IsEnsemble
        {
            get => _isEnsemble;
            set
            {
                SetProperty(ref _isEnsemble, value);
            }
        }

        public bool IsOutOfStock
        {
            get => _isOutOfStock;
            set
            {
                SetProperty(ref _isOutOfStock, value);
            }
        }

        public override bool Equals(object obj)
        {
            var vm = obj as ProductListItemViewModel;
            if (vm == null)
            {
                return false;
            }

            // A missing SKU on either side matches any SKU, so two items with the same code and
            // name are equal unless both have SKUs with different codes.
            return Code == vm.Code && Name == vm.Name && (Sku == null || vm.Sku == null || Sku.Code == vm.Sku.Code);
        }

        public override int GetHashCode()
        {
            // The ?? applies to the whole sum, so a null Code or Name gives 0. Only code and name
            // are hashed, which holds up because equal items always share both.
            return 17 * 23 + Code?.GetHashCode() * 23 + Name?.GetHashCode() ?? 0;
        }

        public async Task<Sku> GetSku()
        {
            var prodDetails = await ProductManager.GetProductDetails(Code);
            // Takes the text after the last '/', so "x/y/z.jpg" yields "z.jpg"; with a null Image
            // it is null and the default SKU is chosen instead.
            var imageName = Image?.Split('/')?.LastOrDefault();

            return imageName == null ? prodDetails.Skus.FirstOrDefault(s => s.Code.Equals(prodDetails.DefaultSkuCode, StringComparison.Ordinal))
                                     : prodDetails.Skus.FirstOrDefault(x => x.Image == imageName);
        }

        /// <summary>
        /// Runs as async void, so exceptions are caught here and reported through
        /// App.HandleException with a localized message.
        /// </summary>
        private async void EnsembleItemTapped()
        {
            try
            {
                await NavService.PresentEnsemblePage(EnsembleID);
            }
            catch (Exception e)
            {
                App.HandleException(Localized["ContentIsNoLongerAvailable"], e);
            }
        }
    }
}
