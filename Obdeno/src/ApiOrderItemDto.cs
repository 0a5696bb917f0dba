using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Mobile API order line of the order history.
    /// </summary>
    public class ApiOrderItemDto
    {
        public SkuDto Sku { get; set; }
        public string Status { get; set; }
        public decimal UnitListPrice { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitItemDiscount { get; set; }
        public decimal UnitOrderDiscount { get; set; }
        public IEnumerable<PackageDto> Packages { get; set; }
        public int UnitShipped { get; set; }
        public int UnitCanceled { get; set; }
        public int UnitRejected { get; set; }

        /// <summary>
        /// The SKU ordered.
        /// </summary>
        public class SkuDto
        {
            public string Id { get; set; }
            public string ProductName { get; set; }
            public string ProductCode { get; set; }
            public NamedValueDto Color { get; set; }
            public NamedValueDto Size { get; set; }
        }

        /// <summary>
        /// A colour or size, by name.
        /// </summary>
        public class NamedValueDto
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// A package the line shipped in.
        /// </summary>
        public class PackageDto
        {
            public string TrackingNo { get; set; }
        }
    }
}
