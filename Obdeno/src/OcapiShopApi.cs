/*
 * Wraps the shop endpoints of a commerce REST service for customers, addresses, baskets, payments,
 * orders, wishlists, catalogue, promotions and stores. Each public method builds a resource path
 * relative to Url, usually with a locale query. It then picks headers, sends the call through
 * HttpHelper.ExecuteRequest and maps the returned DTO to an app model through OcapiUtils. Most
 * updates and deletes go out as POST, with the intended verb handed to AddMethodOverrideHeader.
 * Catalogue reads use plain Headers, customer calls use GetAuthHeaders, and registration and login
 * read the new JWTToken from the response handler they passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Obdeno.Api;
using Obdeno.Api.Util;

namespace Obdeno
{
    public class OcapiShopApi : OcapiApiBase, IOcapiShopApi
    {
        /// <summary>
        /// Rebuilt on every access from BaseUrl, SiteId and ApiVersion, and ends in a slash so each
        /// resource can be appended as a relative path. For example, with SiteId "X" and ApiVersion
        /// "1" the suffix is "/s/X/dw/shop/v1/".
        /// </summary>
        private string Url => $"{BaseUrl}/s/{SiteId}/dw/shop/v{ApiVersion}/";
        /// <summary>
        /// Every country-dependent value here comes from this one setting: the billing address
        /// country_code and the ensemble visibility filter. No per-address country is used.
        /// </summary>
        private static string Region => OcapiUtils.Region;
        /// <summary>
        /// Resolved from AppContainer on each access rather than held in a field. Only RegisterUser
        /// reads it, and only when loyalty is switched on.
        /// </summary>
        private IOcapiExApi OcapiExApi => AppContainer.Resolve<IOcapiExApi>();
        
        /// <summary>
        /// Product list type that GetWishlist looks for among a customer's lists, and the type
        /// CreateWishlist asks for when the customer has none.
        /// </summary>
        private const string WISH_LIST = "wish_list";
        private const string BASKETS = "baskets";

        /// <summary>
        /// Posts the address under the customer and returns the stored copy as the response maps
        /// it. This copy carries whatever id the response assigns, not the one on the input.
        /// </summary>
        public async Task<Address> AddAddress(Address address, string customerId)
        {
            var body = OcapiUtils.GetAddressBody(address);
            var headers = await GetAuthHeaders();
            var response = await HttpHelper.ExecuteRequest<OcapiAddressDto>(Url, $"customers/{customerId}/addresses", HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetAddressFromDto(response);
        }

        public async Task<IEnumerable<Address>> GetAddresses(string customerId)
        {
            var headers = await GetAuthHeaders();
            // A null method argument is passed to ExecuteRequest, which is how this class makes
            // its plain reads. A null response or a null Data list comes back as an empty
            // sequence, not null.
            var response = await HttpHelper.ExecuteRequest<OcapiAddressesDto>(Url, $"customers/{customerId}/addresses", null, null, headers, ResponseHandler);

            return response?.Data?.Select(OcapiUtils.GetAddressFromDto) ?? Enumerable.Empty<Address>();
        }

        /// <summary>
        /// The path takes address.Id, so the address must already exist. The same body builder as
        /// AddAddress is used, and the PATCH response is not mapped or returned.
        /// </summary>
        public async Task UpdateAddress(Address address, string customerId)
        {
            string resource = $"customers/{customerId}/addresses/{address.Id}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = OcapiUtils.GetAddressBody(address);
            await HttpHelper.ExecuteRequest<OcapiAddressDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
        }

        public async Task<User> UpdateUser(User user)
        {
            string resource = $"customers/{user.CustomerId}";
            // Unlike most calls, the user is handed to GetAuthHeaders, so the headers are built
            // for this user rather than for whoever GetAuthHeaders would pick by default.
            var headers = await GetAuthHeaders(user);
            AddMethodOverrideHeader(headers, PATCH);
            var body = new Dictionary<string, object>
            {
                { "first_name", user.FirstName },
                { "last_name", user.LastName },
                { "gender", user.Gender }
            };

            // Names and gender are always in the body, even when null. Birthday and home phone are
            // only added when non-empty, so blank values leave those keys out of the PATCH
            // altogether.
            if (!string.IsNullOrEmpty(user.BirthDate))
            {
                body["birthday"] = user.BirthDate;
            }

            if (!string.IsNullOrEmpty(user.Phone))
            {
                body["phone_home"] = user.Phone;
            }
            var response = await HttpHelper.ExecuteRequest<OcapiUserDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetUserFromDto(response);
        }

        public async Task DeleteAddress(string addressId, string customerId)
        {
            string resource = $"customers/{customerId}/addresses/{addressId}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            await HttpHelper.ExecuteRequest<object>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
        }

        /// <summary>
        /// Reads the methods that can pay for the given basket. The response itself is assumed
        /// non-null, and a missing list gives an empty sequence.
        /// </summary>
        public async Task<IEnumerable<PaymentMethod>> GetPaymentMethods(string bagId)
        {
            var resource = $"{BASKETS}/{bagId}/payment_methods?locale={Locale}";
            var headers = await GetAuthHeaders();
            var response = await HttpHelper.ExecuteRequest<PaymentMethodsDto>(Url, resource, null, null, headers, ResponseHandler);
            var payments = response.ApplicablePaymentMethods?.Select(apm => OcapiUtils.GetPaymentMethodFromDto(apm));
            return payments ?? Enumerable.Empty<PaymentMethod>();
        }

        /// <summary>
        /// The amount comes from total, not payment.Amount. UpdatePayment uses payment.Amount
        /// instead, so callers pick the charge here.
        /// </summary>
        public async Task<Bag> AddPayment(Payment payment, string bagId, decimal total)
        {
            string resource = $"{BASKETS}/{bagId}/payment_instruments?locale={Locale}";
            var headers = await GetAuthHeaders();
            var body = OcapiUtils.GetPaymentDto(payment, total);

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        /// <summary>
        /// Replaces the basket's billing address through a PUT override. country_code is always
        /// Region, whatever country the Address holds. The address id is sent along with the
        /// fields.
        /// </summary>
        public async Task<Bag> AddBillingAddress(Address address, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/billing_address?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PUT);
            var body = new Dictionary<string, object>
            {
                {"id", address.Id},
                {"address1", address.StreetAddress},
                {"address2", address.AptSuite},
                {"city", address.City},
                {"country_code", Region},
                {"first_name", address.FirstName },
                {"last_name", address.LastName },
                {"phone", address.Phone },
                {"postal_code", address.PostalCode },
                {"state_code", address.StateProvince }
            };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> DeletePayment(Payment payment, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/payment_instruments/{payment.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        /// <summary>
        /// Targets the existing payment instrument by payment.Id. The body is rebuilt from the
        /// payment with its own Amount, and the basket comes back from the response.
        /// </summary>
        public async Task<Bag> UpdatePayment(Payment payment, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/payment_instruments/{payment.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = OcapiUtils.GetPaymentDto(payment, payment.Amount);
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        /// <summary>
        /// Registration needs a bearer token before a customer exists, so a guest session is opened
        /// first. Its token authorises the create call.
        /// </summary>
        public async Task<User> RegisterUser(User newUser)
        {
            var guestUser = await GetGuestUser();
            var headers = Headers;
            headers.Add("Authorization", $"Bearer {guestUser.Token}");
            var user = new OcapiUserDto { Login = newUser.Email, Email = newUser.Email, LastName = newUser.LastName, FirstName = newUser.FirstName };
            // The handler is kept in a local because ExecuteRequest records the new session token
            // on it. That token is then read into newUser.Token after the call.
            var responseHandler = ResponseHandler;
            var body = new Dictionary<string, object> { { "password", newUser.Password }, { "customer", user } };
            var response = await HttpHelper.ExecuteRequest<OcapiUserDto>(Url, $"customers?locale={Locale}", HttpMethod.Post, body, headers, responseHandler);
            newUser.Token = responseHandler.JWTToken;
            newUser.CustomerId = response.CustomerId;
            newUser.CustomerNo = response.CustomerNo;

            // Loyalty sign-up runs only after the account exists. Any exception from it is logged
            // and swallowed, so the registered user is still returned with token and ids set.
            if(FeatureFlagManager.IsUsingLoyalty)
            {
                try
                {
                    await OcapiExApi.AssignVirtualCard(newUser);
                }
                catch (Exception e)
                {
                    Logging.LogError("error signing up for loyalty", e);
                }
            }

            return newUser;
        }

        /// <summary>
        /// Held per instance with a count of one, so concurrent LogIn calls on the same instance
        /// run one at a time. Each call gets its own credentials header and response handler
        /// without racing another login.
        /// </summary>
        private readonly SemaphoreSlim _authSemaphore = new SemaphoreSlim(1);

        public async Task<User> LogIn(string email, string password)
        {
            // The release sits in finally, so a failed request or a mapping exception still frees
            // the semaphore. Without it, the next login would wait forever.
            await _authSemaphore.WaitAsync();
            try
            {
                var resource = $"customers/auth?locale={Locale}";
                var headers = Headers;
                // Credentials go in a basic-auth header on fresh Headers, not in the body. The
                // body only names the "credentials" auth type.
                AddBasicAuthHeader(headers, email, password);
                var responseHandler = ResponseHandler;
                var body = new Dictionary<string, object> { { "type", "credentials" } };
                var response = await HttpHelper.ExecuteRequest<OcapiUserDto>(Url, resource, HttpMethod.Post, body, headers, responseHandler);
                // The password and the token captured by the response handler go into the mapping
                // along with the DTO, so the returned User carries both.
                return OcapiUtils.GetUserFromDto(response, password, responseHandler.JWTToken);
            } 
            finally
            {
                _authSemaphore.Release();
            }
        }

        public async Task<bool> ResetPassword(string email, bool migration = false)
        {
            try
            {
                // With migration true the query becomes "?migration=true&locale=..."; otherwise
                // only the locale is sent. Plain Headers are used because the customer is not
                // signed in.
                var resource = $"customers/password_reset{(migration ? $"?migration=true&locale={Locale}" : $"?locale={Locale}")}";
                // The email goes into the JSON body as typed; only a query string needs it
                // URL-encoded.
                var body = new Dictionary<string, object> { { "identification", email }, { "type", "email" } };
                await HttpHelper.ExecuteRequest<string>(Url, resource, HttpMethod.Post, body, Headers, ResponseHandler);
            }
            catch (Exception e)
            {
                Logging.LogError("Error in ResetPassword", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The user argument is not read. The session ended is the one behind GetAuthHeaders, and
        /// the auth resource gets a DELETE override.
        /// </summary>
        public async Task SignOut(User user)
        {
            var resource = $"customers/auth?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            await HttpHelper.ExecuteRequest<object>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
        }

        public async Task<Bag> AddToShoppingBag(BagItem item, string bagId, string shipmentId)
        {
            var headers = await GetAuthHeaders();
            // The body is an array holding one item. FromStoreId and BonusDiscountLineItemId stay
            // null when the item has no store or no gift-with-purchase line, and ShipmentId
            // decides which shipment receives it.
            var resource = $"/{BASKETS}/{bagId}/items?locale={Locale}";

            var body = new[]
            {
                new OcapiBagItemDto
                {
                    ProductId = item.SkuCode,
                    Quantity = item.Quantity,
                    ShipmentId = shipmentId,
                    FromStoreId = item.Store?.Id,
                    BonusDiscountLineItemId = item.GWPLineItem?.Id
                }
            };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> RemoveFromShoppingBag(BagItem item, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/items/{item.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);

            // Removal is a PATCH of the line's quantity to 0 rather than a DELETE of the item. The
            // updated basket is returned.
            var body = new Dictionary<string, object> { { "quantity", 0 } };
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> EditItem(BagItem item, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/items/{item.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);

            // Sends the line's current SkuCode and Quantity, so one call can swap the variant and
            // change the count. bonus_discount_line_item_id is sent as null when there is no gift
            // line.
            var body = new Dictionary<string, object>
            {
                { "product_id", item.SkuCode },
                { "quantity", item.Quantity },
                { "bonus_discount_line_item_id", item.GWPLineItem?.Id }
            };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> AddCouponToBag(string couponCode, string bagId)
        {
            var resource = $"{BASKETS}/{bagId}/coupons?locale={Locale}";
            var headers = await GetAuthHeaders();
            var body = new Dictionary<string, object> { { "code", couponCode } };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> RemoveCouponFromBag(string couponId, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/coupons/{couponId}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);

            // Only the request and mapping are guarded. Any failure is logged and the method
            // returns null instead of a Bag, so callers must treat null as "basket unchanged".
            try
            {
                var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
                return OcapiUtils.GetBagFromDto(response);
            }
            catch (Exception e)
            {
                // Don't crash on trying to remove a coupon that no longer is valid
                Logging.LogError("error removing coupon", e);
            }
            return null;
        }

        /// <summary>
        /// Removes the whole basket with a DELETE override. The response is typed as BasketDto but
        /// is not used.
        /// </summary>
        public async Task DeleteBag(string bagId)
        {
            string resource = $"{BASKETS}/{bagId}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
        }

        /// <summary>
        /// Sets the basket's customer email through a PUT override on the customer sub-resource.
        /// Unlike most basket paths, this one has no locale query.
        /// </summary>
        public async Task<Bag> AddCustomerEmail(string email, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/customer";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PUT);
            var body = new Dictionary<string, object> { { "email", email } };
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> ApplyRewards(string bagId)
        {
            return await RewardsRequest(bagId, "REWARD");
        }

        public async Task<Bag> RemoveRewards(string bagId)
        {
            return await RewardsRequest(bagId, "DELETE_REWARD");
        }

        /// <summary>
        /// Shared by ApplyRewards and RemoveRewards. It PATCHes the basket's c_priceAdjustment
        /// field with the marker the caller gives ("REWARD" or "DELETE_REWARD") and returns the
        /// basket that results.
        /// </summary>
        public async Task<Bag> RewardsRequest(string bagId, string adjustment)
        {
            string resource = $"{BASKETS}/{bagId}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = new Dictionary<string, object> { { "c_priceAdjustment", adjustment } };
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> SetPlatformType(string bagId, string phone)
        {
            string resource = $"{BASKETS}/{bagId}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);

            // c_obdeno_platformType is always "mobile". c_obdeno_phoneNumber is only included when
            // phone is non-empty, so an empty phone sends just the platform field.
            var body = !string.IsNullOrEmpty(phone) ? new Dictionary<string, object> { { "c_obdeno_platformType", "mobile" }, { "c_obdeno_phoneNumber", phone } } : new Dictionary<string, object> { { "c_obdeno_platformType", "mobile" } };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> GetShoppingBag(User user = null)
        {
            // With no user given, the current one comes from UserMgr. Both the customer path and
            // GetAuthHeaders then use that same user.
            user ??= await UserMgr.GetUser(false);
            var resource = $"customers/{user?.CustomerId}/{BASKETS}?locale={Locale}";
            var headers = await GetAuthHeaders(user);
            var response = await HttpHelper.ExecuteRequest<BasketsDto>(Url, resource, null, null, headers, ResponseHandler);
            // A Total of 0 means the customer has no basket, so one is created and tied to
            // user.Email. Otherwise the first basket in the list is mapped and any others are
            // ignored.
            if (response.Total == 0)
            {
                return await CreateBasket(user.Email);
            }
            var basket = response.Baskets?.FirstOrDefault();
            return OcapiUtils.GetBagFromDto(basket);
        }

        /// <summary>
        /// Adds a payment instrument from just the amount and method id, leaving out the card
        /// fields that GetPaymentDto would send. The basket that comes back carries the started
        /// session.
        /// </summary>
        public async Task<Bag> InitializeKlarnaSession(Payment payment, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/payment_instruments?locale={Locale}";
            var headers = await GetAuthHeaders();
            var body = new Dictionary<string, object>
            {
                { "amount", payment.Amount },
                { "payment_method_id", payment.PaymentMethodId }
            };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        /// <summary>
        /// PATCHes the basket field c_klarnaSession with "UPDATE". The session refresh is driven
        /// through a basket field, not a payment instrument.
        /// </summary>
        public async Task<Bag> UpdateKlarnaSession(string bagId)
        {
            string resource = $"{BASKETS}/{bagId}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = new Dictionary<string, object> { { "c_klarnaSession", "UPDATE" } };
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        /// <summary>
        /// Completes the payment instrument created earlier by sending the authorisation token from
        /// payment.Token along with amount and method id. The basket response is not returned.
        /// </summary>
        public async Task AuthorizeKlarnaPayment(Payment payment, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/payment_instruments/{payment.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = new Dictionary<string, object>
            {
                { "amount", payment.Amount },
                { "payment_method_id", payment.PaymentMethodId },
                { "c_klarnaAuthorizationToken", payment.Token }
            };

            await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
        }

        /// <summary>
        /// Catalogue calls pass only Url and resource, so no headers or response handler go with
        /// them.
        /// </summary>
        public async Task<Category> GetCategory(string categoryId)
        {
            var categoriesResource = OcapiUtils.GetCategoriesResource(categoryId);
            var response = await HttpHelper.ExecuteRequest<CategoryDto>(Url, categoriesResource);
            return OcapiUtils.GetCategoryFromDto(response);
        }

        public async Task<IEnumerable<Category>> GetRootCategories()
        {
            // Asks for the "(root)" category and takes the categories of the first result entry.
            // Unlike the list methods above, a missing result returns null rather than an empty
            // sequence.
            var resource = OcapiUtils.GetCategoriesResource("(root)");
            var subcategories = await HttpHelper.ExecuteRequest<SubCategoriesResultDto>(Url, resource);
            IEnumerable<CategoryDto> response = subcategories?.Data?.FirstOrDefault()?.Categories;

            return response != null ? OcapiUtils.GetCategoriesFromDto(response) : null;
        }

        private async Task<User> GetGuestUser()
        {
            // A separate handler is used here so the guest JWT can be read after the call. The
            // returned User holds only that token and the guest CustomerId.
            var responseHandler = ResponseHandler;
            var body = new Dictionary<string, object>
            {
                { "type", "guest" }
            };
            var response = await HttpHelper.ExecuteRequest<OcapiUserDto>(
                Url, 
                "customers/auth?locale=" + Locale,
                HttpMethod.Post, 
                body,
                Headers, 
                responseHandler);
            return new User { Token = responseHandler.JWTToken, CustomerId = response.CustomerId };
        }

        /// <summary>
        /// Two steps: a POST with no body creates the basket, then a PUT override sets its customer
        /// email. The override is added after the first request on purpose, since adding it sooner
        /// would turn the creation POST into a PUT.
        /// </summary>
        private async Task<Bag> CreateBasket(string email)
        {
            string resource = $"{BASKETS}?locale={Locale}";
            var headers = await GetAuthHeaders();
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
            var body = new Dictionary<string, object> { { "email", email } };
            AddMethodOverrideHeader(headers, PUT);
            await HttpHelper.ExecuteRequest<BasketDto>(Url, $"{BASKETS}/{response.BasketId}/customer?locale={Locale}", HttpMethod.Post, body, headers, ResponseHandler);
            // The Bag is mapped from the creation response. The customer-assignment response is
            // discarded, so the returned Bag does not reflect that second call.
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<IEnumerable<Product>> GetProducts(BrowseGroupParameters parameters)
        {
            var resource = OcapiUtils.BuildProductSearchResource(parameters);
            var products = await HttpHelper.ExecuteRequest<OcapiProductHitsDto>(Url, resource, headers: Headers);
            return OcapiUtils.GetProductsFromDto(products);
        }

        /// <summary>
        /// A single search request feeds both results. Products and refinements are mapped from the
        /// same OcapiProductHitsDto, so they always describe the same query.
        /// </summary>
        public async Task<(IEnumerable<Product> products, IEnumerable<Refinement> refinements)> GetProductsAndRefinements(BrowseGroupParameters parameters)
        {
            var resource = OcapiUtils.BuildProductSearchResource(parameters);
            var products = await HttpHelper.ExecuteRequest<OcapiProductHitsDto>(Url, resource, headers: Headers);
            return (OcapiUtils.GetProductsFromDto(products), OcapiUtils.GetRefinementsFromDto(products));
        }

        public async Task<ProductDetails> GetProductDetails(string productCode)
        {
            // The expand list asks for variations, images, prices and availability in one call,
            // and all_images=true asks for every image.
            var resource =
                $"products/{productCode}?expand=variations,images,prices,availability&all_images=true&locale={Locale}";
            var product = await HttpHelper.ExecuteRequest<OcapiProductDto>(Url, resource, headers: Headers, responseHandler: ResponseHandler);
            return OcapiUtils.GetProductDetailsFromDto(product);
        }

        public async Task<IEnumerable<ProductDetails>> GetProductDetails(IEnumerable<string> productCodes)
        {
            // Null or empty codes are dropped, and only the first 24 that remain are joined. For
            // example, ["A", "", "B"] becomes "products/(A,B)?...", and a 30th code never reaches
            // the request.
            var products = string.Join(",", productCodes.Where(pc => !string.IsNullOrEmpty(pc)).Take(24));
            var resource = $"products/({products})?expand=variations,images,prices,availability&all_images=true&locale={Locale}";
            var response = await HttpHelper.ExecuteRequest<OcapiProductsDto>(Url, resource, headers: Headers);
            return response?.Data?.Select(p => OcapiUtils.GetProductDetailsFromDto(p)) ?? Enumerable.Empty<ProductDetails>();
        }

        public async Task<EnsembleDetails> GetEnsembleDetails(string ensembleId)
        {
            var resource =
                $"products/{ensembleId}?expand=set_products,images,variations,prices,availability&all_images=true&locale={Locale}";
            var response = await HttpHelper.ExecuteRequest<OcapiEnsembleDto>(Url, resource, headers: Headers, responseHandler: ResponseHandler);
            return new EnsembleDetails
            {
                Products = response.SetProducts?.Where(sp => sp.VisibleInCountries?.Any() != true || sp.VisibleInCountries?.Any(vic => vic.Equals("ALL", StringComparison.InvariantCultureIgnoreCase) || vic.Equals(Region, StringComparison.InvariantCultureIgnoreCase)) == true).Select(sp => OcapiUtils.GetEnsembleProductFromDto(sp, response.SetProducts.Count())),
                Image = response.ImageGroups?.FirstOrDefault()?.Images?.FirstOrDefault()?.Link?.ReplaceWith("%2520", " ", StringComparison.Ordinal) ?? string.Empty,
                Name = response.Name
            };
        }

        public async Task<Wishlist> GetWishlist(User user)
        {
            var resource = $"customers/{user.CustomerId}/product_lists";
            var headers = await GetAuthHeaders();
            var productLists = await HttpHelper.ExecuteRequest<OcapiProductListsDto>(Url, resource, headers: headers, responseHandler: ResponseHandler);
            // A null Data means the customer has no product lists, so a wish list is created on
            // the same resource with the same headers.
            if (productLists.Data == null)
            {
                return await CreateWishlist(resource, headers);
            }


            // Picks the first list whose Type equals WISH_LIST exactly. Lists of other types are
            // skipped.
            var productList = productLists.Data.FirstOrDefault(d => d.Type.Equals(WISH_LIST));
            return new Wishlist { Id = productList.Id, Items = OcapiUtils.GetWishlistItemsFromDto(productList).ToList() };
        }

        private async Task<Wishlist> CreateWishlist(string resource, Dictionary<string, object> headers)
        {
            var body = new Dictionary<string, object>
            {
                { "type", WISH_LIST }
            };
            // Creation is a POST to the customer's product_lists path with only the type. The new
            // list has the server's id and whatever items the response holds.
            var productList = await HttpHelper.ExecuteRequest<OcapiProductListDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return new Wishlist { Id = productList.Id, Items = OcapiUtils.GetWishlistItemsFromDto(productList).ToList() };
        }

        public async Task<WishlistItem> AddItemToWishlist(User user, string code, string wishlistId)
        {
            var resource = $"customers/{user.CustomerId}/product_lists/{wishlistId}/items";
            var headers = await GetAuthHeaders();
            var body = new Dictionary<string, object>
            {
                { "type", "product" },
                { "product_id",  code }
            };
            var response = await HttpHelper.ExecuteRequest<OcapiProductListItemDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetWishlistItemFromDto(response);
        }

        public async Task RemoveItemFromWishlist(User user, WishlistItem item, string wishlistId)
        {
            string resource = $"customers/{user.CustomerId}/product_lists/{wishlistId}/items/{item.Id}";
            var headers = await GetAuthHeaders();
            // Unlike other deletes here, this sends HttpMethod.Delete directly, with no method
            // override header.
            await HttpHelper.ExecuteRequest<object>(Url, resource, HttpMethod.Delete, null, headers, ResponseHandler);
        }

        public async Task<Payment> AddPaymentMethod(Payment payment)
        {
            // The customer comes from UserMgr rather than a parameter. The security code goes in a
            // separate c_security_code field next to the mapped card.
            var user = await UserMgr.GetUser(false);
            var resource = $"customers/{user.CustomerId}/payment_instruments?locale={Locale}";
            var headers = await GetAuthHeaders();
            var body = new Dictionary<string, object>
            {
                { "payment_method_id", payment.PaymentMethodId},
                { "c_security_code", payment.PaymentCard.SecurityCode},
                { "payment_card", OcapiUtils.GetCreditCardFromDto(payment.PaymentCard) }
            };
            var response = await HttpHelper.ExecuteRequest<CustomerPaymentInstrumentDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetPaymentFromPaymentInstrumentDto(response);
        }

        public async Task<IEnumerable<Payment>> GetPaymentMethods()
        {
            var user = await UserMgr.GetUser(false);
            var resource = $"customers/{user.CustomerId}/payment_instruments?locale={Locale}";
            var headers = await GetAuthHeaders();
            var paymentInstrumentsDto = await HttpHelper.ExecuteRequest<CustomerPaymentInstrumentsDto>(Url, resource, headers: headers, responseHandler: ResponseHandler);
            return paymentInstrumentsDto?.Data?.Select(d => OcapiUtils.GetPaymentFromPaymentInstrumentDto(d)) ?? Enumerable.Empty<Payment>();
        }
        
        public async Task DeletePaymentMethod(Payment payment)
        {
            var user = await UserMgr.GetUser(false);
            // Uses payment.CustomerPaymentId, the id of the saved customer instrument, not the
            // basket-level payment.Id.
            var resource = $"customers/{user.CustomerId}/payment_instruments/{payment.CustomerPaymentId}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            await HttpHelper.ExecuteRequest<object>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
        }

        public async Task<CheckoutOrder> PlaceOrder(string bagId, string ccv = null)
        {
            // A non-null ccv adds a cvn query parameter; otherwise only locale and the device id
            // as beacon are sent. The basket id travels in the body, not the path.
            string resource = ccv == null ?
                $"/orders?locale={Locale}&beacon={Platform.DeviceId}" : $"/orders?cvn={ccv}&locale={Locale}&beacon={Platform.DeviceId}";
            var headers = await GetAuthHeaders();
            var body = new Dictionary<string, object>
            {
                {"basket_id", bagId}
            };
            var response = await HttpHelper.ExecuteRequest<OcapiOrderDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetOrderFromDto(response);
        }

        public async Task<CheckoutOrder> PayOrder(CheckoutOrder order, Payment payment)
        {
            // Targets the instrument already attached to the placed order. GetPaymentDto is called
            // without a total here, unlike the basket payment calls.
            string resource = $"/orders/{order.OrderNo}/payment_instruments/{payment.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);
            var body = OcapiUtils.GetPaymentDto(payment);
            var response = await HttpHelper.ExecuteRequest<OcapiOrderDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetOrderFromDto(response);
        }

        public async Task<Promotion> GetPromotion(string promotionId)
        {
            // The id is escaped before it goes into the path. The promotion's Name becomes the
            // Description, and only id, name and dates are kept.
            var escapedId = Uri.EscapeUriString(promotionId);
            var resource = $"promotions/{escapedId}?locale={Locale}";
            var promotion = await HttpHelper.ExecuteRequest<PromotionDto>(Url, resource, headers: Headers, responseHandler: ResponseHandler);
            return new Promotion
            {
                Id = promotion.Id,
                Description = promotion.Name,
                StartDate = promotion.StartDate,
                EndDate = promotion.EndDate
            };
        }

        public async Task<IEnumerable<ShippingMethod>> GetShippingMethods(string bagId, string shipmentId)
        {
            string resource = $"{BASKETS}/{bagId}/shipments/{shipmentId}/shipping_methods?locale={Locale}";
            var headers = await GetAuthHeaders();
            var response = await HttpHelper.ExecuteRequest<ShippingMethodsDto>(Url, resource, headers: headers, responseHandler: ResponseHandler);
            return response.ApplicableShippingMethods?.Select(asm => new ShippingMethod
            {
                Id = asm.Id,
                Name = asm.Description ?? asm.Name,
                Rate = (decimal)asm.Price,
                ExpectedDelivery = OcapiUtils.ParseExpectedDelivery(asm.EstimatedArrivalTime),
                IsDefault = !string.IsNullOrEmpty(response.DefaultShippingMethodId) && asm.Id.Equals(response.DefaultShippingMethodId),
                IsStorePickup = asm.StorePickupEnabled
            }) ?? Enumerable.Empty<ShippingMethod>();
        }

        public async Task<Bag> SetShippingMethod(ShippingMethod shippingMethod, string bagId, string shipmentId)
        {
            string resource = $"{BASKETS}/{bagId}/shipments/{shipmentId}?locale={Locale}";

            // The body is built before the headers, and the PATCH override then targets the
            // shipment itself rather than a sub-resource.
            var body = OcapiUtils.GetShippingMethodDto(shippingMethod);

            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);

            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> SetShippingAddress(Address address, string bagId, string shipmentId)
        {
            string resource = $"{BASKETS}/{bagId}/shipments/{shipmentId}/shipping_address?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PUT);

            var body = OcapiUtils.GetShippingAddressDto(address);
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> AddShipment(string shippingMethodId, string bagId, Address shippingAddress = null)
        {
            string resource = $"{BASKETS}/{bagId}/shipments";
            var headers = await GetAuthHeaders();
            // Every new shipment gets a shipping_method with the given id. shipping_address is
            // added only when an address is passed, so a shipment can be created before its
            // address is known.
            var body = new Dictionary<string, object> { { "shipping_method", new Dictionary<string, object> { { "id", shippingMethodId } } } };
            if (shippingAddress != null)
            {
                body["shipping_address"] = OcapiUtils.GetShippingAddressDto(shippingAddress);
            }

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> DeleteShipment(string shipmentId, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/shipments/{shipmentId}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, DELETE);
            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, null, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Bag> MoveItem(BagItem item, string shipmentId, string bagId)
        {
            string resource = $"{BASKETS}/{bagId}/items/{item.Id}?locale={Locale}";
            var headers = await GetAuthHeaders();
            AddMethodOverrideHeader(headers, PATCH);

            // Moving a line is a PATCH of shipment_id. The current quantity is sent alongside it
            // so the count stays as it was.
            var body = new Dictionary<string, object>
            {
                { "shipment_id", shipmentId },
                { "quantity", item.Quantity }
            };

            var response = await HttpHelper.ExecuteRequest<BasketDto>(Url, resource, HttpMethod.Post, body, headers, ResponseHandler);
            return OcapiUtils.GetBagFromDto(response);
        }

        public async Task<Store> GetStore(string storeId)
        {
            var resource = $"stores/{storeId}";
            var response = await HttpHelper.ExecuteRequest<OcapiStoreDetailsDto>(Url, resource, HttpMethod.Get, headers: Headers, responseHandler: ResponseHandler);
            // The store is turned into an Address for display: FirstName holds the store name and
            // LastName is the literal "Store". Only Address1 is copied, so there is no AptSuite.
            return new Store
            {
                Id = response.Id,
                Name = response.Name,
                Address = new Address
                {
                    FirstName = response.Name,
                    LastName = "Store",
                    StreetAddress = response.Address1,
                    City = response.City,
                    StateProvince = response.StateCode,
                    PostalCode = response.PostalCode,
                    Phone = response.Phone
                }
            };
        }

        /// <summary>
        /// Loads the signed-in customer's profile, found through UserMgr, and maps it with the
        /// one-argument GetUserFromDto, so no password or token is set on the result.
        /// </summary>
        public async Task<User> GetCustomer()
        {
            var user = await UserMgr.GetUser(false);
            var resource = $"customers/{user.CustomerId}";
            var headers = await GetAuthHeaders();
            var dto = await HttpHelper.ExecuteRequest<OcapiUserDto>(Url, resource, HttpMethod.Get, headers: headers, responseHandler: ResponseHandler);
            return OcapiUtils.GetUserFromDto(dto);
        }
    }
}
