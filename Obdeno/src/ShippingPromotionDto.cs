namespace Obdeno
{
    /// <summary>
    /// OCAPI shipping promotion of a shipping method; the app reads none of its fields.
    /// </summary>
    public class ShippingPromotionDto
    {
    }
}
