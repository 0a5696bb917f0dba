using System;

namespace Obdeno
{
    /// <summary>
    /// Entry of a product's c_comingSoon JSON: the date until which it is coming soon in a country.
    /// </summary>
    public class ComingSoonDto
    {
        public string CountryCode { get; set; }
        public DateTime EndDate { get; set; }
    }
}
