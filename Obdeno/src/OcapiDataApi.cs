/*
 * Client for the data API. Each call builds a resource path with its query string, gets a bearer
 * header from the shared DataApiResponseHandler, and sends the request through
 * HttpHelper.ExecuteRequest with that same handler, which turns known faults into exceptions.
 * Product lookups catch and log exceptions and fall back to empty results, while customer and
 * notify-me calls let exceptions propagate. AddNotifyMeRequests reads the custom object stored for
 * an email, merges the product code into its JSON-encoded list for the current site, and writes
 * the whole object back with a POST carrying a PUT override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdeno.Api.Util;

namespace Obdeno
{
    public class OcapiDataApi : OcapiApiBase, IOcapiDataApi
    {
        /// <summary>
        /// There is one handler per instance, so the token it caches is reused by every call this
        /// client makes.
        /// </summary>
        private readonly DataApiResponseHandler _responseHandler = new DataApiResponseHandler();

        /// <summary>
        /// This is plain concatenation, so BaseUrl must end with a slash for the path segments to
        /// stay separate.
        /// </summary>
        private string DataUrl => BaseUrl + "s/-/dw/data/v" + ApiVersion + "/";

        protected RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public async Task<IEnumerable<ProductEnsemble>> GetProductSets(string productCode)
        {
            try
            {
                var resource =
                    "products/" + productCode + "?site_id=" + SiteId + "&expand=sets,images" +
                    "&locale=" + Locale;
                var headers = await GetHeaders();
                var productSets =
                    (await HttpHelper.ExecuteRequest<ProductSetResponseDto>(DataUrl, resource, null, null,
                        headers, _responseHandler)).ProductSets;
                // DateTime.Parse throws on an unparseable creation date, which the catch below
                // turns into an empty result; a null ProductSets list also gives an empty result.
                var productEnsembles = productSets?.Select(ps => new ProductEnsemble()
                    {
                        Id = ps.Id,
                        DateCreated = DateTime.Parse(ps.CreationDate)
                    }).ToList();
                return productEnsembles ?? Enumerable.Empty<ProductEnsemble>();
            }
            catch (Exception ex)
            {
                Logging.LogError("Could not get Product Sets for " + productCode, ex);
                return Enumerable.Empty<ProductEnsemble>();
            }
        }

        public async Task GetOrderProductDetails(OrderProduct orderProduct)
        {
            try
            {
                var resource = "products/" + orderProduct.SkuCode + "?site_id=" + SiteId +
                               "&expand=images" + "&locale=" + Locale;
                var headers = await GetHeaders();
                var orderProductDetails =
                    await HttpHelper.ExecuteRequest<OrderProductDetailsDto>(DataUrl, resource, null, null,
                        headers, _responseHandler);
                // Only the last path segment of the image URL is kept, e.g. ".../large/shoe.jpg"
                // gives "shoe.jpg"; a missing image gives an empty string.
                orderProduct.Image =
                    orderProductDetails.Image?.AbsUrl?.Split('/')?.LastOrDefault() ?? string.Empty;
                orderProduct.Color = orderProductDetails.ObdenoColorGroup ?? string.Empty;
                orderProduct.Size = orderProductDetails.ObdenoSize ?? string.Empty;
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and swallowed, so the product keeps whatever fields it
                // already had.
                Logging.LogError("Could not get Orrde Product Details for "
                                 + orderProduct.SkuCode, ex);
            }
        }

        public async Task DeleteCustomer(string customerNo)
        {
            var resource = "customer_lists/obdeno_us/customers/" + customerNo;
            var headers = await GetHeaders();
            // The data API receives a POST, and the override header tells it to treat the call as
            // a DELETE; unlike the lookups, failures here propagate to the caller.
            AddMethodOverrideHeader(headers, DELETE);
            await HttpHelper.ExecuteRequest<object>(DataUrl, resource, HttpMethod.Post, null,
                headers, _responseHandler);
        }

        public async Task<OcapiErrorResponseDto> GetCustomer(string customerNo)
        {
            var resource = "customer_lists/" + SiteId + "/customers/" + customerNo;
            var headers = await GetHeaders();
            return await HttpHelper.ExecuteRequest<OcapiErrorResponseDto>(DataUrl, resource, null, null,
                headers, _responseHandler);
        }

        public async Task AddNotifyMeRequests(string email, string code)
        {
            var resource = "custom_objects/NotifyMeRequests/" + email;
            var headers = await GetHeaders();
            try
            {
                var notifyMeRequest = await GetNotifyMeRequest(email);
                // With no stored list there is nothing to merge, so a fresh object replaces the
                // stored one.
                if (string.IsNullOrEmpty(notifyMeRequest.NotifyMeList))
                {
                    await AddNewNotifyMeRequest(email, code, resource, headers);
                }
                else
                {
                    var notifyMeList =
                        JsonConvert.DeserializeObject<NotifyMeListDto>(notifyMeRequest.NotifyMeList);
                    // JSON that parses to null or has no notify-me entries is also replaced rather
                    // than merged.
                    if (notifyMeList?.NotifyMe == null)
                    {
                        await AddNewNotifyMeRequest(email, code, resource, headers);
                        return;
                    }
                    else
                    {
                        var nmList = notifyMeList.NotifyMe.ToList();
                        var site = nmList.FirstOrDefault(nm => nm.Site == SiteId);
                        // If this site has no entry yet, one is built for the code; if its entry
                        // lacks this code, the code's notification is appended; if the code is
                        // already there, the list is left as is but still written back below.
                        if (site == null)
                        {
                            site = OcapiUtils.GetNotifyMe(SiteId, code);
                            nmList.Add(site);
                        }
                        else if (!site.CustomerNotifications.Any(cn => cn.ProductVariationId == code))
                        {
                            site.CustomerNotifications.Add(OcapiUtils.GetCustomerNotification(code));
                        }
                        notifyMeList.NotifyMe = nmList;
                    }
                    notifyMeRequest.NotifyMeList = JsonConvert.SerializeObject(notifyMeList);
                    await AddNotifyMeRequest(notifyMeRequest, resource, headers);
                }
            }
            catch (OcapiApiException ex)
            {
                // The handler maps CustomObjectNotFoundException to code 404, meaning no object
                // exists for this email yet, so one is created; any other API error is rethrown.
                if (ex.Code == 404)
                {
                    await AddNewNotifyMeRequest(email, code, resource, headers);
                }
                else
                {
                    throw;
                }
            }
        }

        public async Task<NotifyMeRequestsDto> GetNotifyMeRequest(string email)
        {
            var resource = "custom_objects/NotifyMeRequests/" + email;
            var headers = await GetHeaders();
            return await HttpHelper.ExecuteRequest<NotifyMeRequestsDto>(DataUrl, resource, null, null,
                headers, _responseHandler);
        }

        private async Task AddNewNotifyMeRequest(string email, string code, string resource,
            Dictionary<string, object> headers)
        {
            // The new object is keyed by the email and holds a list built for just this code and
            // site.
            var newNotifyMeRequest = new NotifyMeRequestsDto
            {
                KeyProperty = "email",
                KeyValueString = email,
                ObjectType = "NotifyMeRequests",
                NotifyMeList = OcapiUtils.BuildNotifyMeList(code, SiteId)
            };
            await AddNotifyMeRequest(newNotifyMeRequest, resource, headers);
        }

        private async Task AddNotifyMeRequest(NotifyMeRequestsDto notifyMeRequest, string resource,
            Dictionary<string, object> headers)
        {
            // The override is added to the caller's dictionary, so the headers passed in must not
            // already carry a method override.
            AddMethodOverrideHeader(headers, PUT);
            await HttpHelper.ExecuteRequest<OcapiErrorResponseDto>(DataUrl, resource, HttpMethod.Post,
                notifyMeRequest, headers, _responseHandler);
        }

        /// <summary>
        /// The returned headers carry only the bearer token; the client-id header from the base
        /// Headers property is not included.
        /// </summary>
        private async Task<Dictionary<string, object>> GetHeaders()
        {
            var authToken = await _responseHandler.GetDataApiAuthToken();
            return new Dictionary<string, object>
            {
                {"Authorization", $"Bearer {authToken}"}
            };
        }
    }
}
