/*
 * Looks up nearby collect points either by postal code or by coordinates. Each method builds its
 * own query string and sends it through one shared request method, which maps the nested result
 * into CollectPoint objects with addresses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public class HubBoxApi : IHubBoxApi
    {
        /// <summary>
        /// Read from static configuration on every access rather than cached.
        /// </summary>
        private string Url => StaticConfigurationManager.GetStaticValue("hubbox_base_url");

        public async Task<IEnumerable<CollectPoint>> GetCollectPoints(string zipCode)
        {
            var resource = $"nearest?query={zipCode}&page=0&dist=50&privateDist=100&size=10";

            return await ExecuteRequest(resource);
        }

        public async Task<IEnumerable<CollectPoint>> GetCollectPoints(double latitude, double longitude)
        {
            // Invariant culture keeps a dot as the decimal separator, so 45.5 is sent as 45.5 and
            // not 45,5; longitude goes before latitude.
            var resource = string.Format(CultureInfo.InvariantCulture, "nearest?page=0&size=10&lng={0}&lat={1}&dist=50", longitude, latitude);

            return await ExecuteRequest(resource);
        }

        private async Task<IEnumerable<CollectPoint>> ExecuteRequest(string resource)
        {
            var hubBoxResponse = await HttpHelper.ExecuteRequest<HubBoxDto>(Url, resource);

            // A null anywhere along the chain yields an empty sequence. The Select is lazy, so a
            // point with no Meta or Address throws only when the caller enumerates the result.
            return hubBoxResponse
                    ?.Embedded
                    ?.CollectPoints
                    ?.Select(cp => new CollectPoint
                    {
                        Id = cp.Id,
                        Name = cp.Name,
                        Network = cp.Meta.Network,
                        Type = cp.Meta.Type,
                        Address = new Address
                        {
                            FirstName = cp.Name,
                            StreetAddress = cp.Address.Street1,
                            AptSuite = cp.Address.Street2,
                            City = cp.Address.City,
                            StateProvince = cp.Address.Region,
                            PostalCode = cp.Address.PostCode
                        }
                    })
                    ?? Enumerable.Empty<CollectPoint>();
        }
    }
}
