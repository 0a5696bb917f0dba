namespace Obdeno
{
    /// <summary>
    /// A shipment of the bag with its shipping method and address.
    /// </summary>
    public class Shipment
    {
        public string Id { get; set; }
        public ShippingMethod ShippingMethod { get; set; }
        public decimal ShippingTotal { get; set; }
        public Address ShippingAddress { get; set; }
    }
}
