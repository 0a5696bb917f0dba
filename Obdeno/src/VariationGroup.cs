namespace Obdeno
{
    /// <summary>
    /// A colour variation group of a product: the group's product code and its colour code.
    /// </summary>
    public class VariationGroup
    {
        public string Code { get; set; }
        public string Color { get; set; }
    }
}
