namespace Obdeno
{
    /// <summary>
    /// Fulfilment states of an order or order line.
    /// </summary>
    public enum OrderStatusEnum
    {
        PENDING,
        SHIPPED,
        CANCELED,
        CANCELING
    }
}
