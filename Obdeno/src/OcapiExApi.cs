/*
 * Client for the custom ocapiex endpoints, which are addressed per site and locale and
 * authenticated with Basic credentials from configuration. Every public method builds a request
 * dictionary and goes through ExecuteExRequest. That method assembles the endpoint, headers and
 * resource path and hands them to HttpHelper with a new OcapiResponseHandler. The results are then
 * mapped from DTOs to app types, and some responses carry a fault object that the calling method
 * checks itself.
 */
using Obdeno.Api.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdeno
{
    public class OcapiExApi : OcapiApiBase, IOcapiExApi
    {
        private ILocationServices LocationServices => AppContainer.Resolve<ILocationServices>();

        private string BasicAuthUser => StaticConfigurationManager.GetStaticValue("ocapi_basic_auth_user");

        private string BasicAuthPassword =>
            StaticConfigurationManager.GetStaticValue("ocapi_basic_auth_password");

        public async Task<LoyaltyData> AssignVirtualCard(User user)
        {
            var loyaltyRequest = new Dictionary<string, object>
            {
                {"customerNo", user.CustomerNo},
                {"addguesslist", true},
                {"guessemail", user.Email}
            };
            var result =
                await ExecuteExRequest<OcapiUserDto>("loyaltyAccount", HttpMethod.Post, "", loyaltyRequest);
            return OcapiUtils.GetLoyaltyDataFromDto(result);
        }

        public async Task<Registered> IsRegisteredUser(string email)
        {
            var resource = "CustomerRegistration";
            // The email is URL-encoded into the query string, while the request dictionary is
            // still passed as the body.
            var query = "?email=" + WebUtility.UrlEncode(email);
            var request = new Dictionary<string, object> {{"type", "credentials"}};
            var ret = await ExecuteExRequest<IsRegisteredDto>(resource, HttpMethod.Get, query, request);
            return new Registered
            {
                IsRegistered = ret.Registered,
                IsLegacy = ret.Legacy,
                IsMigrated = ret.Migrated
            };
        }

        public async Task<decimal> GetGiftCardBalance(string cardNumber, string pinNumber)
        {
            var resource = "CheckBalance";
            var request = new Dictionary<string, object>
            {
                {"cardNo", cardNumber},
                {"cardPin", pinNumber}
            };
            var ret = await ExecuteExRequest<OcapiGiftCardBalanceResponse>(resource,
                HttpMethod.Post, "", request);
            // A fault in the response body becomes an OcapiApiException carrying the fault's
            // message.
            if (ret?.Fault != null)
            {
                throw new OcapiApiException(ret.Fault.Message);
            }
            return (decimal) ret.Result.Balance;
        }

        public async Task<IEnumerable<Store>> GetStores(string skuCode)
        {
            // Without a known location no request is sent and an empty list is returned.
            if (LocationServices.Location == null)
            {
                return Enumerable.Empty<Store>();
            }
            var request = new Dictionary<string, object>
            {
                {"latitude", LocationServices.Location.Latitude},
                {"longitude", LocationServices.Location.Longitude},
                {"distanceRadius", 250},
                {"productId", skuCode}
            };
            var hits = (await ExecuteExRequest<StoreResultDto>("searchStocks", HttpMethod.Post, "",
                request)).Hits;
            // Select is deferred, so stores are built from DTOs only when the caller enumerates;
            // no hits gives an empty sequence.
            return hits?.Select(s => OcapiUtils.GetStoreFromDto(s)) ?? Enumerable.Empty<Store>();
        }

        public async Task<Store> GetStoreStock(string storeId, string productId)
        {
            var request = new Dictionary<string, object>
            {
                {"storeId", storeId},
                {"productId", productId}
            };
            var storeHit = (await ExecuteExRequest<StoreResultDto>("searchStocks", HttpMethod.Post, "",
                request))?.Hits?.FirstOrDefault();
            // Only the first hit is used; no hits gives null.
            return storeHit == null ? null : OcapiUtils.GetStoreFromDto(storeHit);
        }

        public async Task<string> UpcProductCodeSearch(string upcBarcode)
        {
            var resource = "product";
            var query = "?id=" + upcBarcode;
            var ret = await ExecuteExRequest<OcapiProductUPCDto>(resource, HttpMethod.Get, query);
            // EmptySearchHitsException means the barcode matched no product and becomes null; any
            // other fault falls through to ProductId.
            if (ret.Fault != null && ret.Fault.Type.Equals("EmptySearchHitsException"))
            {
                return null;
            }
            return ret.ProductId;
        }

        private async Task<T> ExecuteExRequest<T>(string resource, HttpMethod method, string query = "",
            object body = null) where T : class
        {
            // The endpoint path uses underscores, e.g. locale "en-US" becomes "en_US".
            var locale = Locale.Replace('-', '_');
            var endpoint = BaseUrl + "s/" + SiteId + "/" + locale + "/ocapiex/";
            // Headers builds a new dictionary on each read, so adding the Basic header does not
            // affect other requests.
            var headers = Headers;
            AddBasicAuthHeader(headers, BasicAuthUser, BasicAuthPassword);
            resource = AppendSlashForRedirect(resource, query);
            return await HttpHelper.ExecuteRequest<T>(endpoint, resource, method, body, headers,
                ResponseHandler);
        }

        private string AppendSlashForRedirect(string resource, string query)
        {
            // With the flag on, resource "product" and query "?id=1" give "product/?id=1"; with it
            // off, they give "product?id=1".
            if (!FeatureFlagManager.PerformAutomaticRedirect)
            {
                return resource + query;
            }
            return resource + "/" + query;
        }
    }
}
