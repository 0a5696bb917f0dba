/*
 * Groups loyalty data under a card number: a LoyaltyAccount and an AwardAccount of coupons, each
 * with an amount and expiration date. PointsBalance entries are typed by a string. Message records
 * carry a title, content URL, unread flag, sent date and AlertMessage.
 */
using System;
using System.Collections.Generic;
using Akavache;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obdeno
{
    public class LoyaltyData
    {
        public string CardNumber { get; set; }
        public LoyaltyAccount LoyaltyAccount { get; set; }
        public AwardAccount AwardAccount { get; set; }
    }

    public class AwardAccount
    {
        /// <summary>
        /// Coupons is a public field rather than a property, and it starts out null.
        /// </summary>
        public IEnumerable<AwardCoupon> Coupons;
    }

    public class AwardCoupon
    {
        public DateTime ExpirationDate { get; set; }
        public decimal Amount { get; set; }
    }

    public class PointsBalance
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class Message
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ContentUrl { get; set; }
        public bool IsUnread { get; set; }
        public DateTime SentDate { get; set; }
        public MarketingCloudMessage AlertMessage { get; set; }
    }
}
