/*
 * Shared base for API clients that supplies configuration-backed endpoint parts, the client-id
 * header, user bearer headers and helpers for method-override and Basic auth headers. Each
 * property is expression-bodied, so every read re-resolves configuration or services and builds a
 * new object.
 */
using Obdeno.Api.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Obdeno
{
    public class OcapiApiBase
    {
        protected const string DELETE = "DELETE";
        protected const string PATCH = "PATCH";

        protected const string PUT = "PUT";

        protected OcapiResponseHandler ResponseHandler => new OcapiResponseHandler();

        protected UserManager UserMgr => AppContainer.Resolve<UserManager>();

        protected string ClientId => OcapiUtils.ClientId;

        protected string Locale => OcapiUtils.Locale;

        /// <summary>
        /// A new dictionary is built on each read, so callers can add headers to it without
        /// affecting other requests.
        /// </summary>
        protected Dictionary<string, object> Headers =>
            new Dictionary<string, object>
            {
                {"x-dw-client-id", ClientId}
            };

        protected string BaseUrl => StaticConfigurationManager.GetStaticValue("ocapi_base_url");

        protected string SiteId => StaticConfigurationManager.GetVariableValue("ocapi_site_id");

        protected string ApiVersion => StaticConfigurationManager.GetStaticValue("ocapi_api_version");

        protected async Task<Dictionary<string, object>> GetAuthHeaders(User user = null)
        {
            // Without a user argument the current user is fetched; a null user or token yields
            // "Bearer " with nothing after it.
            if (user == null)
            {
                user = await UserMgr.GetUser(false);
            }
            return new Dictionary<string, object>
            {
                {"Authorization", $"Bearer {user?.Token}"}
            };
        }

        protected void AddMethodOverrideHeader(Dictionary<string, object> headers, string method)
        {
            // Dictionary.Add throws if the key is already present, so this runs at most once per
            // header dictionary.
            headers.Add("x-dw-http-method-override", method);
        }

        protected void AddBasicAuthHeader(Dictionary<string, object> headers, string email, string password)
        {
            var auth = $"{email}:{password}";
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            headers.Add("Authorization", $"Basic {encoded}");
        }
    }
}
