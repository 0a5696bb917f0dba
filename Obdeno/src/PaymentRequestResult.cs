namespace Obdeno
{
    /// <summary>
    /// The payment to place the order with. A struct, because the checkout returns default when no
    /// payment was given; IsValid is then false.
    /// </summary>
    public struct PaymentRequestResult
    {
        public PaymentResult Payment { get; set; }
        /// <summary>
        /// The shipment a device wallet supplies with its payment.
        /// </summary>
        public Shipment Shipment { get; set; }

        /// <summary>
        /// True when there is a payment and a billing address to place the order with.
        /// </summary>
        public bool IsValid => Payment.Payment != null && Payment.BillingAddress != null;
    }
}
