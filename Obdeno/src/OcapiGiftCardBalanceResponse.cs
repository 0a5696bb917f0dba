namespace Obdeno
{
    /// <summary>
    /// Gift card balance result (ocapiex CheckBalance): the balance, or a fault.
    /// </summary>
    public class OcapiGiftCardBalanceResponse
    {
        public OcapiErrorResponseDto.FaultDto Fault { get; set; }
        public BalanceResultDto Result { get; set; }

        /// <summary>
        /// Balance of the gift card.
        /// </summary>
        public class BalanceResultDto
        {
            public double Balance { get; set; }
        }
    }
}
