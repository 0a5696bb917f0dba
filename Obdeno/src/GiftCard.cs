namespace Obdeno
{
    /// <summary>
    /// A gift card with its PIN and remaining balance; the balance goes down as it pays the bag.
    /// </summary>
    public class GiftCard
    {
        public string CardNumber { get; set; }
        public string PinNumber { get; set; }
        public decimal Balance { get; set; }
    }
}
