namespace Obdeno
{
    /// <summary>
    /// A shop; Qty is its stock of the SKU asked about and Distance is in miles from the shopper.
    /// </summary>
    public class Store
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Address Address { get; set; }
        public int Qty { get; set; }
        public double Distance { get; set; }
    }
}
