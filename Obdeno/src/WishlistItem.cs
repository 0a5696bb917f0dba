namespace Obdeno
{
    /// <summary>
    /// A product or SKU code in the wishlist; equal by Code, so a code is listed once.
    /// </summary>
    public class WishlistItem
    {
        public string Id { get; set; }
        public string Code { get; set; }

        public override bool Equals(object obj) => obj is WishlistItem item && Code == item.Code;

        public override int GetHashCode() => Code?.GetHashCode() ?? 0;
    }
}
