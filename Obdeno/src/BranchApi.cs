using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Obdeno
{
    /// <summary>
    /// Reads the data attached to a Branch link from Branch's link API.
    /// </summary>
    public class BranchApi : IBranchApi
    {
        private const string BRANCH_API_URL_ID = "branch_api_url";

        /// <summary>
        /// The "data" object of the link; empty when the link carries none.
        /// </summary>
        public async Task<Dictionary<string, object>> GetLinkProperties(string link, string key)
        {
            var baseUrl = StaticConfigurationManager.GetStaticValue(BRANCH_API_URL_ID);
            var resource = $"v1/url?url={WebUtility.UrlEncode(link)}&branch_key={key}";
            var response = await HttpHelper.ExecuteRequest<JObject>(baseUrl, resource);
            return response?["data"]?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();
        }
    }
}
