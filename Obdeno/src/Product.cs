/*
 * Summary of a product: name, thumbnail, code, prices and flags. IsSale and IsOutOfStock are
 * stored values, not derived from Price or ListPrice.
 */
namespace Obdeno
{
    public class Product
    {
        public string Name { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Code { get; set; }
        public decimal Price { get; set; }
        public decimal ListPrice { get; set; }
        public bool IsSale { get; set; }
        public bool IsOutOfStock { get; set; }
        public string EnsembleId { get; set; }
    }
}
