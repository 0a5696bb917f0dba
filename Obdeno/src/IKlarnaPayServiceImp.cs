/*
 * Requests Klarna authorization for the given payment DTO, with no return value.
 */
namespace Obdeno
{
    public interface IKlarnaPayServiceImp
    {
        void Authorize(KlarnaPaymentDto paymentDto);
    }
}
