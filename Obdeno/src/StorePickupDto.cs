/*
 * Response shape for store pickup lookups: a status, messages and a result listing locations with
 * distance, address and a quantity.
 */
using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// No JsonProperty attributes are used, so keys bind by property name.
    /// </summary>
    class StorePickupResponse
    {
        public string Status { get; set; }
        public IEnumerable<string> Messages { get; set; }
        public StorePickupResultDto Result { get; set; }
    }

    class StorePickupResultDto
    {
        public IEnumerable<LocationDto> Locations { get; set; }
    }

    class LocationDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Distance and Qty default to 0 when the key is missing.
        /// </summary>
        public double Distance { get; set; }
        public LocationAddressDto Address { get; set; }
        public int Qty { get; set; }
    }

    class LocationAddressDto
    {
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
    }
}
