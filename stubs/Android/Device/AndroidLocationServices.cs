// Stand-in for the Android head's location service: the fused location provider and the geocoder's zip lookup.
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// The device's position and the geocoder's answers are whatever the host sets: no position and
    /// no known zip codes unless told otherwise.
    /// </summary>
    public class AndroidLocationServices : ILocationServices
    {
        /// <summary>
        /// The last known position; null when the device has none.
        /// </summary>
        public static Location CurrentLocation { get; set; }

        /// <summary>
        /// Zip code → address with City and StateProvince.
        /// </summary>
        public static Dictionary<string, Address> ZipCodes { get; } = new Dictionary<string, Address>();

        public Location Location => CurrentLocation;

        public Task UpdateLocation()
        {
            return Task.CompletedTask;
        }

        public Task<Address> GetCityAndStateFromZip(string zipCode)
        {
            ZipCodes.TryGetValue(zipCode?.Trim() ?? string.Empty, out var address);
            return Task.FromResult(address == null ? null : new Address { City = address.City, StateProvince = address.StateProvince, PostalCode = zipCode });
        }
    }
}
