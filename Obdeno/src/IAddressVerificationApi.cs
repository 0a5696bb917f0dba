/*
 * Asynchronously checks an address and returns the verification result.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IAddressVerificationApi
    {
        Task<AddressVerificationResult> VerifyAddress(Address address);
    }
}
