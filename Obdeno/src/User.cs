namespace Obdeno
{
    /// <summary>
    /// Shop customer as the app keeps it (cached as JSON); Token is the session token of the shop
    /// API.
    /// </summary>
    public class User
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CustomerId { get; set; }
        public string CustomerNo { get; set; }
        public string ContactId { get; set; }
        public Gender Gender { get; set; }
        public string Phone { get; set; }
        public string BirthDate { get; set; }
        public LoyaltyData LoyaltyData { get; set; }

        public string FullName => $"{FirstName} {LastName}".Trim();
    }
}
