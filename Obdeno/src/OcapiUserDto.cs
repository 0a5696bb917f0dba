using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI customer document, also sent as the customer of a registration.
    /// </summary>
    public class OcapiUserDto
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("customer_no")]
        public string CustomerNo { get; set; }

        [JsonProperty("c_sscid")]
        public string SSCCId { get; set; }

        /// <summary>
        /// Nullable, so a missing or null gender stays null instead of taking the enum's default
        /// value.
        /// </summary>
        [JsonProperty("gender")]
        public Gender? Gender { get; set; }

        [JsonProperty("phone_home")]
        public string PhoneHome { get; set; }

        /// <summary>
        /// Kept as the raw string from the server, without being parsed as a date.
        /// </summary>
        [JsonProperty("birthday")]
        public string Birthday { get; set; }

        [JsonProperty("c_loyaltyCardNumber")]
        public string LoyaltyCardNumber { get; set; }

        /// <summary>
        /// The CA fields use their own c_CA keys, and each is read independently of its plain
        /// counterpart.
        /// </summary>
        [JsonProperty("c_CALoyaltyCardNumber")]
        public string CALoyaltyCardNumber { get; set; }

        /// <summary>
        /// Nullable, so missing loyalty data stays distinct from a level of 0.
        /// </summary>
        [JsonProperty("c_loyaltyLevel")]
        public int? LoyaltyLevel { get; set; }

        [JsonProperty("c_CALoyaltyLevel")]
        public int? CALoyaltyLevel { get; set; }

        [JsonProperty("c_loyaltyPoints")]
        public double? LoyaltyPoints { get; set; }

        [JsonProperty("c_CALoyaltyPoints")]
        public double? CALoyaltyPoints { get; set; }

        [JsonProperty("c_totalAwards")]
        public double? TotalAwards { get; set; }

        [JsonProperty("c_CATotalAwards")]
        public double? CATotalAwards { get; set; }

        [JsonProperty("c_rewardExpiration")]
        public string RewardExpiration { get; set; }

        [JsonProperty("c_CARewardExpiration")]
        public string CARewardExpiration { get; set; }
    }
}
