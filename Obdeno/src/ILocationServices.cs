/*
 * Refreshes and exposes the current location, and returns an Address for a zip code.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface ILocationServices
    {
        Task UpdateLocation();
        Location Location { get; }
        Task<Address> GetCityAndStateFromZip(string zipCode);
    }
}
