namespace Obdeno
{
    /// <summary>
    /// Mobile API loyalty customer result.
    /// </summary>
    public class OcapiLoyaltyCustomerDto
    {
        public LoyaltyCustomerDto Customer { get; set; }

        /// <summary>
        /// Loyalty sign-up and birth dates of the customer.
        /// </summary>
        public class LoyaltyCustomerDto
        {
            public string SignupDate { get; set; }
            public string BirthDate { get; set; }
        }
    }
}
