namespace Obdeno
{
    /// <summary>
    /// Tile of the "more to love" carousel on a product page; tapping it opens ProductCode.
    /// </summary>
    public class RelatedProductViewModel : ViewModelBase
    {
        public string ProductCode { get; set; }

        public string Name { get; set; }

        public bool IsSale { get; set; }

        public decimal Price { get; set; }

        public decimal ListPrice { get; set; }

        public string ThumbnailUrl { get; set; }
    }
}
