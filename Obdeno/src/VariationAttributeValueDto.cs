namespace Obdeno
{
    /// <summary>
    /// OCAPI value of a variation attribute.
    /// </summary>
    public class VariationAttributeValueDto
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
