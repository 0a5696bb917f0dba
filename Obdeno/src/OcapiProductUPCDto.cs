namespace Obdeno
{
    /// <summary>
    /// Barcode (UPC) lookup result (ocapiex product): the product id, or a fault.
    /// </summary>
    public class OcapiProductUPCDto
    {
        public OcapiErrorResponseDto.FaultDto Fault { get; set; }
        public string ProductId { get; set; }
    }
}
