namespace Obdeno
{
    /// <summary>
    /// A product size; a higher Sort comes nearer the front of the product's size list.
    /// </summary>
    public class ProductSizeDefinition
    {
        public string Value { get; set; }
        public int Sort { get; set; }
    }
}
