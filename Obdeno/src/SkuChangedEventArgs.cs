using System;

namespace Obdeno
{
    /// <summary>
    /// The SKU chosen on a product page changed from OldSku to NewSku.
    /// </summary>
    public class SkuChangedEventArgs : EventArgs
    {
        public string ProductCode { get; set; }
        public Sku OldSku { get; set; }
        public Sku NewSku { get; set; }
    }
}
