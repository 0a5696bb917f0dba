namespace Obdeno
{
    /// <summary>
    /// Mobile API loyalty transaction.
    /// </summary>
    public class OcapiTransactionDto
    {
        public double TransactionTotal { get; set; }
    }
}
