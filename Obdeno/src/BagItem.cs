using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// One line of the bag (cached as JSON); Store is set for an in-store pickup line.
    /// </summary>
    public class BagItem
    {
        public string Id { get; set; }
        public string SkuCode { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public Store Store { get; set; }
        public bool IsGift { get; set; }
        public bool IsGiftCard { get; set; }
        public string ShipmentId { get; set; }
        public GWPLineItem GWPLineItem { get; set; }
        /// <summary>
        /// Never null: gift lines are checked promotion by promotion.
        /// </summary>
        public IEnumerable<string> PromotionIds { get; set; } = new List<string>();
    }
}
