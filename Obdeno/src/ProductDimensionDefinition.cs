namespace Obdeno
{
    /// <summary>
    /// A product dimension (drop / length), combined with the size as "{size}x{dimension}".
    /// </summary>
    public class ProductDimensionDefinition
    {
        public string Value { get; set; }
        public int Sort { get; set; }
    }
}
