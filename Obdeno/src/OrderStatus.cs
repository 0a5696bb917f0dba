namespace Obdeno
{
    /// <summary>
    /// Fulfilment status of an order or order line.
    /// </summary>
    public class OrderStatus
    {
        public OrderStatus(OrderStatusEnum status)
        {
            Status = status;
        }

        public OrderStatusEnum Status { get; }
    }
}
