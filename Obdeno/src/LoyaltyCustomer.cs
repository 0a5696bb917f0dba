using System;

namespace Obdeno
{
    /// <summary>
    /// Loyalty customer record from the mobile API; a date it cannot read is default(DateTime).
    /// </summary>
    public class LoyaltyCustomer
    {
        public DateTime SignupDate { get; set; }
        public DateTime BirthDate { get; set; }
    }
}
