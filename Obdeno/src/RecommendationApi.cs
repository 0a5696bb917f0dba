/*
 * Fetches the codes of products related to one product from a recommendation service whose base
 * URL and recommender name come from configuration. Any failure is logged and yields an empty
 * sequence instead of an exception.
 */
namespace Obdeno
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class RecommendationApi : OcapiApiBase, IRecommendationApi
    {
        public async Task<IEnumerable<string>> GetRelatedProductCodes(string productCode)
        {
            var einsteinRecommender = StaticConfigurationManager.GetVariableValue("einstein_recommender");
            // The path combines the SiteId from OcapiApiBase with the configured recommender name.
            var resource = $"personalization/recs/bdrr-{SiteId}/{einsteinRecommender}";

            var einsteinBaseUrl = StaticConfigurationManager.GetStaticValue("einstein_base_url");

            // The product is identified by its code, with altIdType "vgroup", inside a one-item
            // products list.
            var body = new Dictionary<string, object>
            {
                 {
                    "products", new List<Dictionary<string, object>>
                    {
                        new Dictionary<string, object>
                        {
                            { "id", productCode }, { "altIdType", "vgroup" },
                        },
                    }
                 },
                 { "realm", "bdrr" },
                 { "userId", "" },
            };

            var headers = new Dictionary<string, object>
            {
                { "clientId", ClientId },
            };

            try
            {
                // No response handler is passed, so DefaultResponseHandler is used and only a
                // failed status or a transport error throws.
                var response = await HttpHelper.ExecuteRequest<EinsteinRecommendationsDto>(einsteinBaseUrl, resource, HttpMethod.Post, body, headers);
                // A missing response or recommendation list gives an empty sequence rather than
                // null.
                return response?.Recs?.Select(r => r.Id) ?? Enumerable.Empty<string>();
            }
            catch (Exception ex)
            {
                Logging.LogError($"error getting recommendations", ex);
            }

            // Reached only after an exception has been logged.
            return Enumerable.Empty<string>();
        }
    }
}
