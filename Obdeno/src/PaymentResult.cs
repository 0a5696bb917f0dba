using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// What a payment page returns. A struct, because pages complete with default when closed and
    /// callers then read Payment (null meaning cancelled) without a null check.
    /// </summary>
    public struct PaymentResult
    {
        public Payment Payment { get; set; }
        public Address BillingAddress { get; set; }
        public IEnumerable<Address> Addresses { get; set; }
        /// <summary>
        /// The page that produced the result, to reset and wait on again after a failed save.
        /// </summary>
        public IResettablePage<PaymentResult> ResettablePage { get; set; }
    }
}
