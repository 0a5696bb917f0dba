/*
 * Converts between the app's model objects and the commerce API's JSON shapes. Outbound methods
 * build Dictionary<string, object> request bodies and resource paths with query strings. Inbound
 * methods map DTOs into categories, products, bags, orders, payments, stores and users. Region,
 * locale and culture come from a RegionManager that is resolved through AppContainer on each read,
 * so results depend on that ambient state at call time. Public mappers pass work to private
 * helpers for SKUs, colors, sizes, images, coupons, promotions and payments; several of these
 * share one BasketDto or one variation attribute list. Size and drop values are filtered and
 * ordered against the configured size list through SizeComparer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Obdeno.Api.Util
{
    public static class OcapiUtils
    {
        /// <summary>
        /// Applied-discount types that IsGwp treats as a GWP adjustment. They are matched with
        /// case-sensitive ordinal Equals, so a type of "Bonus" would not match.
        /// </summary>
        public static readonly string[] GwpDiscountTypes = { "bonus", "bonus_choice" };
        /// <summary>
        /// Month/year pattern that FormatExpirationDate uses to write expiry strings and
        /// GetPaymentFromPaymentInstrumentDto uses to parse them back. Month 3 gives "03" before
        /// the separator and a four-digit year after it.
        /// </summary>
        public const string DATE_FORMAT = "MM/yyyy";
        /// <summary>
        /// Sequence that RepairCategoryImageUrl and GetProductFromDto replace with a single space
        /// in image URLs.
        /// </summary>
        private const string BAD_ESCAPE = "%2520";
        /// <summary>
        /// Promotion id that marks the rewards adjustment. GetRewardsFromBasketDto picks it out,
        /// and GetPromotionsFromDto excludes it, so a bag shows it only as Rewards and not again
        /// among Promotions.
        /// </summary>
        private const string REWARDS_PROMO_ID = "loyaltyPoints";

        /// <summary>
        /// Expression-bodied, so every read of Locale, Region or the culture resolves the manager
        /// from the container again instead of caching it.
        /// </summary>
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        /// <summary>
        /// Read from static configuration on each access and appended to the category resource
        /// path.
        /// </summary>
        public static string ClientId => StaticConfigurationManager.GetStaticValue("x-dw-client-id");

        /// <summary>
        /// Appended to category and product search queries, and used to build the culture that
        /// parses gift card balances.
        /// </summary>
        public static string Locale => RegionMgr.GetAppCulture();

        /// <summary>
        /// Sent as country_code in both address bodies, whatever country the Address itself
        /// describes.
        /// </summary>
        public static string Region => RegionMgr.GetRegionCode();

        /// <summary>
        /// Builds the body for adding a payment instrument with the given amount, choosing fields
        /// by PaymentMethodId. PaymentMethodId must be non-null because Equals is called on it. Any
        /// method not matched below, KLARNA included, yields null, so callers must handle a null
        /// body.
        /// </summary>
        public static Dictionary<string, object> GetPaymentDto(Payment payment, decimal amount)
        {
            // A stored card is referenced by CustomerPaymentId. Only the security code is sent
            // through GetBodyFromCreditCard; the card number is not part of this body.
            if (payment.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
            {
                return new Dictionary<string, object>
                {
                    ["amount"] = amount,
                    ["customer_payment_instrument_id"] = payment.CustomerPaymentId,
                    ["payment_card"] = GetBodyFromCreditCard(payment.PaymentCard)
                };
            }

            if (payment.PaymentMethodId.Equals(PaymentMethod.PAYPAL))
            {
                return new Dictionary<string, object>
                {
                    ["amount"] = amount,
                    ["payment_method_id"] = payment.PaymentMethodId
                };
            }

            // Wallet methods send the token under a method-specific custom key: c_appletoken here,
            // c_googletoken in the next branch.
            if (payment.PaymentMethodId.Equals(PaymentMethod.APPLE_PAY))
            {
                return new Dictionary<string, object>
                {
                    ["amount"] = amount,
                    ["payment_method_id"] = payment.PaymentMethodId,
                    ["c_appletoken"] = payment.Token
                };
            }

            if (payment.PaymentMethodId.Equals(PaymentMethod.GOOGLE_PAY))
            {
                return new Dictionary<string, object>
                {
                    ["amount"] = amount,
                    ["payment_method_id"] = payment.PaymentMethodId,
                    ["c_googletoken"] = payment.Token
                };
            }

            if (payment.PaymentMethodId.Equals(PaymentMethod.GIFT_CARD))
            {
                // The PIN is Base64-encoded twice: its UTF-8 bytes become a Base64 string, and
                // that string's UTF-8 bytes are encoded again. GetPaymentFromDto(PaymentDto)
                // reverses this with two FromBase64String steps, so both sides must keep the same
                // layering.
                var encodedPin = Convert.ToBase64String(Encoding.UTF8.GetBytes(payment.GiftCard.PinNumber));
                encodedPin = Convert.ToBase64String(Encoding.UTF8.GetBytes(encodedPin));
                // The balance is sent as a currency-formatted string. On the way back it is parsed
                // with NumberStyles.Currency in the Locale culture.
                var giftCardBalance = MoneyHelper.FormatWithCurrency(payment.GiftCard.Balance);
                // The card number goes out twice, under gift_certificate_code and under the custom
                // c_giftcardNumber key.
                return new Dictionary<string, object>
                {
                    ["amount"] = amount,
                    ["payment_method_id"] = payment.PaymentMethodId,
                    ["gift_certificate_code"] = payment.GiftCard.CardNumber,
                    ["c_giftcardNumber"] = payment.GiftCard.CardNumber,
                    ["c_encodedPin"] = encodedPin,
                    ["c_giftcardBalance"] = giftCardBalance
                };
            }
            return null;
        }

        /// <summary>
        /// A null input gives null rather than an empty sequence, because of the ?. operator.
        /// GetCategoryFromDto relies on this to leave SubCategories null for leaves. The result is
        /// lazy, so filtering and the recursive mapping run only when it is enumerated.
        /// </summary>
        public static IEnumerable<Category> GetCategoriesFromDto(IEnumerable<CategoryDto> categoryDtos)
        {
            bool IsValidCategory(CategoryDto c)
            {
                // A category is kept only when ShowInMenu is set and its CSS class does not
                // contain "mapp-hide" anywhere, ignoring case. A null class is kept. A class of
                // "nav MAPP-HIDE-mobile" hides the category because the check matches a substring.
                return c.ShowInMenu && (c.MenuCssClass == null || c.MenuCssClass.IndexOf("mapp-hide", StringComparison.OrdinalIgnoreCase) == -1);
            }

            return categoryDtos?.Where(IsValidCategory).Select(c => GetCategoryFromDto(c));
        }

        /// <summary>
        /// If the thumbnail can't be repaired, the tile falls back to the placeholder. The hero is
        /// an empty string when there is no image, and the hero placeholder when an image exists
        /// but can't be repaired. Type is PARENT whenever Categories is non-null, even when that
        /// list is empty.
        /// </summary>
        public static Category GetCategoryFromDto(CategoryDto dto)
        {
            return new Category
            {
                Id = dto.Id,
                Name = dto.Name,
                TileImageUrl = RepairCategoryImageUrl(dto.Thumbnail) ?? StaticConfigurationManager.TilePlaceholderImage,
                HeroImageUrl = !string.IsNullOrEmpty(dto.Image) ? RepairCategoryImageUrl(dto.Image) ?? StaticConfigurationManager.HeroPlaceholderImage : string.Empty,
                Type = dto.Categories != null ? Category.CategoryType.PARENT : Category.CategoryType.LEAF,
                SubCategories = GetCategoriesFromDto(dto.Categories)
            };
        }

        /// <summary>
        /// levels=3 asks for three levels of subcategories in one call. categoryId is interpolated
        /// as is, without URL encoding.
        /// </summary>
        public static string GetCategoriesResource(string categoryId)
        {
            return $"categories/{categoryId}?levels=3&client_id={OcapiUtils.ClientId}&locale={OcapiUtils.Locale}";
        }

        /// <summary>
        /// Maps a payment method DTO by id using ordinal string ==. Credit cards become a
        /// CreditCardPaymentMethod that carries the parsed card specs. Gift card takes a localized
        /// name, KLARNA a fixed name, and any unknown id keeps the DTO name with no image.
        /// </summary>
        public static PaymentMethod GetPaymentMethodFromDto(OcapiPaymentMethodDto paymentMethodDto) {
            if (paymentMethodDto.Id == PaymentMethod.PAYPAL) {
                return new PaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = paymentMethodDto.Name,
                    Image = Images.ICON_PAYPAL
                };
            } else if (paymentMethodDto.Id == PaymentMethod.CREDIT_CARD) {
                // Cards is a lazy Select over paymentMethodDto.Cards, which must be non-null here.
                // Each spec's length and prefix strings are expanded by ParseNumberLengths and
                // ParseNumberPrefixes.
                return new CreditCardPaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = paymentMethodDto.Name,
                    Image = string.Empty,
                    Cards = paymentMethodDto.Cards.Select(c => new CreditCardSpec {
                        CardType = c.CardType,
                        Name = c.Name,
                        NumberLengths = ParseNumberLengths(c.NumberLengths),
                        NumberPrefixes = ParseNumberPrefixes(c.NumberPrefixes),
                        SecurityCodeLength = c.SecurityCodeLength
                    })
                };
            } else if (paymentMethodDto.Id == PaymentMethod.APPLE_PAY) {
                return new PaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = paymentMethodDto.Name,
                    Image = Images.ICON_APPLE_PAY
                };
            } else if (paymentMethodDto.Id == PaymentMethod.GOOGLE_PAY) {
                return new PaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = paymentMethodDto.Name,
                    Image = Images.ICON_GOOGLE
                };
            } else if (paymentMethodDto.Id == PaymentMethod.GIFT_CARD) {
                return new PaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = LocalizationService.GetText("GiftCard")
                };
            } else if (paymentMethodDto.Id == PaymentMethod.KLARNA) {
                return new PaymentMethod {
                    Id = paymentMethodDto.Id,
                    Name = "Klarna",
                    Image = Images.KLARNA
                };
            } else {
            return new PaymentMethod {
                Id = paymentMethodDto.Id,
                Name = paymentMethodDto.Name
            };
            }
        }

        /// <summary>
        /// Includes address_id so a saved address can be referenced. GetShippingAddressDto builds
        /// the same fields without it.
        /// </summary>
        public static Dictionary<string, object> GetAddressBody(Address address)
        {
            return new Dictionary<string, object>
            {
                ["address_id"] = address.Id,
                ["first_name"] = address.FirstName,
                ["last_name"] = address.LastName,
                ["address1"] = address.StreetAddress,
                ["address2"] = address.AptSuite,
                ["country_code"] = Region,
                ["state_code"] = address.StateProvince,
                ["city"] = address.City,
                ["postal_code"] = address.PostalCode,
                ["phone"] = address.Phone
            };
        }

        /// <summary>
        /// Page size is fixed at 48. The category refinement takes refine_1, and BuildRefineQuery
        /// numbers the others from refine_2. The search text and category id are inserted without
        /// URL encoding.
        /// </summary>
        public static string BuildProductSearchResource(BrowseGroupParameters parameters)
        {
            // PageNumber is 1-based: page 3 gives start (3 - 1) * 48 = 96, and a missing page
            // gives start 0.
            var start = (parameters.PageNumber.HasValue ? parameters.PageNumber.Value - 1 : 0) * 48;
            var q = string.IsNullOrEmpty(parameters.SearchCriteria) ? string.Empty : $"q={parameters.SearchCriteria}&";
            var refine = parameters.Refine == null ? string.Empty : BuildRefineQuery(parameters.Refine);
            var catRefine = string.IsNullOrEmpty(parameters.CategoryId) ? null : $"refine_1=cgid={parameters.CategoryId}";
            return $"product_search?{q}{catRefine}{refine}&expand=prices,images,availability&start={start}&count=48&locale={Locale}";
        }

        /// <summary>
        /// Drops hits whose HitType is "master" and keeps the rest, including "set" hits. The list
        /// is materialized, and a null Hits gives an empty list.
        /// </summary>
        public static IEnumerable<Product> GetProductsFromDto(OcapiProductHitsDto dto)
        {
            return dto.Hits?.Where(h => h.HitType != "master").
                                Select(h => GetProductFromDto(h)).ToList() ?? new List<Product>();
        }

        /// <summary>
        /// Skus and VariationGroups are lazy projections and stay null when their source lists are
        /// null. StockLevel is 0 when no inventory is attached. The coming-soon flag is parsed from
        /// a per-region JSON string by GetIsComingSoon.
        /// </summary>
        public static ProductDetails GetProductDetailsFromDto(OcapiProductDto product)
        {
            // Takes the highest price across the product's price books as the list price, as the
            // product hits do. Each SKU below uses it as ListPrice when present, and otherwise
            // falls back to the variant's own price.
            var salePrice = (decimal?)product.Prices?.Values?.Max();
            return new ProductDetails
            {
                Code = product.Id,
                Name = product.Name,
                Description = product.ShortDescription,
                Details = product.LongDescription,
                Skus = product.Variants?.Select(v => GetSkuFromDto(v, product.ImageGroups, product.VariationAttributes, salePrice)),
                BaseImageUrl = StaticConfigurationManager.ImageBaseUrl,
                DefaultSkuCode = FindDefaultSku(product.Variants, product.VariationGroups, product.Id),
                Colors = GetColorsFromDto(product.VariationAttributes, product.ImageGroups),
                Sizes = GetSizesFromDto(product.VariationAttributes),
                Dimensions = GetDimensionsFromDto(product.VariationAttributes),
                IsSoldOut = product.IsSoldOut,
                IsSellable = product.IsSellable,
                IsComingSoon = GetIsComingSoon(product.IsComingSoon),
                HasVideo = product.HasCloudinaryVideo,
                StockLevel = (product.Inventory == null) ? 0 : product.Inventory.StockLevel,
                VariationGroups = product.VariationGroups?.Select(vg => GetVariationGroupFromDto(vg))
            };
        }

        /// <summary>
        /// Builds a lighter ProductDetails for a set member. A null sale price means each SKU's
        /// ListPrice equals its variant Price. The default SKU is simply the first variant, and
        /// count is stored as EnsembleItemCount.
        /// </summary>
        public static EnsembleProduct GetEnsembleProductFromDto(SetProductDto productDto, int count)
        {
            var product = new ProductDetails
            {
                Code = productDto.Id,
                Name = productDto.Name,
                Skus = productDto.Variants?.Select(v => GetSkuFromDto(v, productDto.ImageGroups, productDto.VariationAttributes, null)),
                BaseImageUrl = StaticConfigurationManager.ImageBaseUrl,
                IsSoldOut = productDto.IsSoldOut,
                DefaultSkuCode = productDto.Variants?.FirstOrDefault()?.ProductId,
                Colors = GetColorsFromDto(productDto.VariationAttributes, productDto.ImageGroups),
                Sizes = GetSizesFromDto(productDto.VariationAttributes),
                Dimensions = GetDimensionsFromDto(productDto.VariationAttributes)
            };

            // The first variant's color decides which image stands for the whole member.
            var color = productDto.Variants?.FirstOrDefault()?.VariationValues?.Color;
            // With a color, takes the first image of the first group whose variation values
            // include that color; with no color, the first image of the first group. No match
            // leaves Image null. Each group's VariationAttributes must be non-null for the Any
            // call.
            var image = color != null ? productDto.ImageGroups?.FirstOrDefault(ig => ig.VariationAttributes.Any(va => va.Values.Any(v => v.Value.Equals(color))))?.Images?.FirstOrDefault()?.Link : productDto.ImageGroups?.FirstOrDefault()?.Images?.FirstOrDefault()?.Link;
            return new EnsembleProduct
            {
                Product = product,
                EnsembleItemCount = count,
                Image = image
            };
        }

        /// <summary>
        /// The store name doubles as Address.FirstName. Last name, postal code and phone stay
        /// unset. Store, its Address and Stock must all be non-null.
        /// </summary>
        public static Store GetStoreFromDto(OcapiStoreHitDto dto)
        {
            return new Store
            {
                Id = dto.Store.Id,
                Name = dto.Store.Name,
                Address = new Address
                {
                    FirstName = dto.Store.Name,
                    StreetAddress = dto.Store.Address.Address1,
                    AptSuite = dto.Store.Address.Address2,
                    City = dto.Store.Address.City,
                    StateProvince = dto.Store.Address.StateCode
                },
                Qty = dto.Stock.QuantityAvailable,
                Distance = dto.Store.Distance
            };
        }

        /// <summary>
        /// Materialized. A null item list gives an empty list.
        /// </summary>
        public static IEnumerable<WishlistItem> GetWishlistItemsFromDto(OcapiProductListDto dto)
        {
            return dto.CustomerProductListItems?.Select(cpli => GetWishlistItemFromDto(cpli)).ToList() ?? new List<WishlistItem>();
        }

        public static WishlistItem GetWishlistItemFromDto(OcapiProductListItemDto dto)
        {
            return new WishlistItem
            {
                Id = dto.Id,
                Code = dto.ProductId
            };
        }

        /// <summary>
        /// Builds an outbound card body from a CreditCard. ExpirationDate must split on '/' into at
        /// least two integer parts, or int.Parse throws. Spaces are removed from the number, so
        /// digits grouped in fours are sent as one run.
        /// </summary>
        public static Dictionary<string, object> GetCreditCardFromDto(CreditCard creditCard)
        {
            // expected date format: MM/YYYY
            var dateParts = creditCard.ExpirationDate.Split('/');
            var expirationMonth = int.Parse(dateParts[0]);
            var expirationYear = int.Parse(dateParts[1]);
            var cardNumber = creditCard.Number.Replace(" ", "");
            return new Dictionary<string, object> {
                { "number", cardNumber },
                { "card_type", creditCard.CardType},
                { "expiration_month", expirationMonth },
                { "expiration_year", expirationYear }
            };
        }

        /// <summary>
        /// The expiry string is built and then parsed back with the region culture only to compute
        /// IsExpired. If the parse fails, cardExpirationDate stays default(DateTime), year 1, so
        /// the card counts as expired. A card expiring in the current month and year is not
        /// expired; one from the previous month is.
        /// </summary>
        public static Payment GetPaymentFromPaymentInstrumentDto(CustomerPaymentInstrumentDto dto)
        {
            var expirationDate = FormatExpirationDate(dto.PaymentCard.ExpirationMonth, dto.PaymentCard.ExpirationYear);
            DateTime.TryParseExact(expirationDate, DATE_FORMAT, RegionMgr.GetCulture(), DateTimeStyles.None, out DateTime cardExpirationDate);
            return new Payment
            {
                CustomerPaymentId = dto.PaymentInstrumentId,
                PaymentMethodId = dto.PaymentMethodId,
                PaymentCard = new CreditCard { Number = dto.PaymentCard.MaskedNumber, ExpirationDate = expirationDate, CardType = dto.PaymentCard.CardType },
                IsExpired = cardExpirationDate.Year < DateTime.Today.Year || (cardExpirationDate.Year == DateTime.Today.Year && cardExpirationDate.Month < DateTime.Today.Month)
            };
        }

        /// <summary>
        /// Maps a placed order. ProductItems must be non-null for the ProductCount sum, although
        /// OrderItems guards it. IsBopis is false when Shipments is null, and true for an empty
        /// list, since All is true on an empty sequence.
        /// </summary>
        public static CheckoutOrder GetOrderFromDto(OcapiOrderDto orderDto)
        {
            var order = new CheckoutOrder
            {
                OrderNo = orderDto.OrderNo,
                Total = (decimal)orderDto.OrderTotal,
                SubTotal = (decimal)orderDto.ProductSubTotal,
                TaxTotal = (decimal)orderDto.TaxTotal,
                ShippingTotal = (decimal)orderDto.ShippingTotal,
                OrderPayments = orderDto.PaymentInstruments?.Select(pi => GetPaymentFromDto(pi)) ?? Enumerable.Empty<Payment>(),
                DeliveryBy = GetDeliveryByFromDto(orderDto.Shipments),
                ProductCount = orderDto.ProductItems.Sum(pi => pi.Quantity),
                IsBopis = orderDto.Shipments?.All(s => s.ShippingMethod?.StorePickupEnabled ?? false) ?? false,
                CreationDate = orderDto.CreationDate,
                OrderItems = orderDto.ProductItems?.Select(pi => GetProductItemFromDto(pi)) ?? Enumerable.Empty<OrderProduct>(),
                ShippingAddress = GetAddressFromDto(orderDto.Shipments?.FirstOrDefault()?.ShippingAddress),
                OrderDiscounts = orderDto.OrderPriceAdjustments?.Select(opa => new Discount { Amount = (decimal)opa.Price }) ?? Enumerable.Empty<Discount>(),
                Errors = orderDto.Flash?.Select(f => new CheckoutError { Error = f.Type, Message = f.Message }).ToList() ?? Enumerable.Empty<CheckoutError>(),
            };

            // DeliveryBy was first set from the first non-pickup shipment. When the first
            // shipment's window has a dash, its upper bound replaces that value: "3-5" gives today
            // plus 5 days. A window without a dash keeps the earlier value.
            var estimatedDeliveryParts = orderDto.Shipments?.FirstOrDefault()?.ShippingMethod?.EstimatedArrivalTime?.Split('-');
            if (estimatedDeliveryParts != null &&
                estimatedDeliveryParts.Count() > 1 &&
                double.TryParse(estimatedDeliveryParts[1].Trim(), out double deliveryDaysMax))
            {
                order.DeliveryBy = DateTime.Today.AddDays(deliveryDaysMax);
            }
            return order;
        }

        /// <summary>
        /// Trims every text field and normalizes the phone through FormatPhoneNumber. addressDto
        /// must be non-null, and the country code is not mapped.
        /// </summary>
        public static Address GetAddressFromDto(OcapiAddressDto addressDto)
        {
            return new Address
            {
                Id = addressDto.AddressId,
                FirstName = addressDto.FirstName?.Trim(),
                LastName = addressDto.LastName?.Trim(),
                StreetAddress = addressDto.Address1?.Trim(),
                AptSuite = addressDto.Address2?.Trim(),
                City = addressDto.City?.Trim(),
                StateProvince = addressDto.StateCode?.Trim(),
                PostalCode = addressDto.PostalCode?.Trim(),
                Phone = FormatPhoneNumber(addressDto.Phone)
            };
        }

        /// <summary>
        /// Turns an arrival window into a date. "3-5" gives today plus 5 days and "7" gives today
        /// plus 7. Null or unparseable input gives default(DateTime). The number is parsed with the
        /// current culture and may be fractional.
        /// </summary>
        public static DateTime ParseExpectedDelivery(string expectedDelivery)
        {
            if (expectedDelivery == null)
                return default;

            var window = expectedDelivery.Split('-');
            if (window != null && window.Count() >= 1)
            {
                // A single value is used as is; otherwise the second part is the upper bound.
                // Further parts are ignored, so "1-2-3" uses 2.
                var target = window.Count() == 1 ? window[0] : window[1];
                if (double.TryParse(target.Trim(), out double daysMax))
                {
                    return DateTime.Today.AddDays(daysMax);
                }
            }
            return default;
        }

        /// <summary>
        /// Builds the body for updating an existing instrument, using payment.Amount instead of an
        /// argument. A credit card sends its instrument id, amount and security code, and
        /// GOOGLE_PAY sends the card type. Every other method sends only its id.
        /// </summary>
        public static Dictionary<string, object> GetPaymentDto(Payment payment)
        {
            if (payment.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
            {
                return new Dictionary<string, object>
                {
                    ["customer_payment_instrument_id"] = payment.CustomerPaymentId,
                    ["amount"] = payment.Amount,
                    ["payment_card"] = new Dictionary<string, object>
                    {
                        ["security_code"] = payment.PaymentCard.SecurityCode
                    },
                };
            }

            if (payment.PaymentMethodId.Equals(PaymentMethod.GOOGLE_PAY))
            {
                return new Dictionary<string, object>
                {
                    ["payment_method_id"] = payment.PaymentMethodId,
                    ["payment_card"] = new Dictionary<string, object>
                    {
                        ["card_type"] = payment.PaymentCard.CardType
                    },
                };
            }

            return new Dictionary<string, object>
            {
                ["payment_method_id"] = payment.PaymentMethodId,
            };
        }

        // Shipments

        public static Dictionary<string, object> GetShippingMethodDto(ShippingMethod shippingMethod)
        {
            // The method id is nested under shipping_method as its own object.
            Dictionary<string, object> shippingMethodMap = new Dictionary<string, object> {
                {"id", shippingMethod.Id}
            };
            // Always targets the fixed "Shipment_1" id. Collect point fields are sent as empty
            // strings, not omitted, when no collect point is set.
            return new Dictionary<string, object>
            {
                ["shipping_method"] = shippingMethodMap,
                ["shipment_id"] = "Shipment_1",
                ["c_collectPointId"] = shippingMethod.CollectPoint?.Id ?? string.Empty,
                ["c_collectPointName"] = shippingMethod.CollectPoint?.Name ?? string.Empty,
                ["c_collectPointNetwork"] = shippingMethod.CollectPoint?.Network ?? string.Empty,
                ["c_collectPointType"] = shippingMethod.CollectPoint?.Type ?? string.Empty,
            };
        }

        /// <summary>
        /// Same address fields as GetAddressBody without address_id. The country again comes from
        /// the current Region.
        /// </summary>
        public static Dictionary<string, object> GetShippingAddressDto(Address address)
        {
            return new Dictionary<string, object>
            {
                ["first_name"] = address.FirstName,
                ["last_name"] = address.LastName,
                ["address1"] = address.StreetAddress,
                ["address2"] = address.AptSuite,
                ["city"] = address.City,
                ["country_code"] = Region,
                ["phone"] = address.Phone,
                ["postal_code"] = address.PostalCode,
                ["state_code"] = address.StateProvince
            };
        }

        /// <summary>
        /// Picks the default SKU in order. First, a variant whose id equals the product code. Next,
        /// if a variation group has that code, the first variant sharing the group's color, or
        /// failing that the first variant. Otherwise the first variant. A null variant list gives
        /// null.
        /// </summary>
        private static string FindDefaultSku(IEnumerable<VariantDto> variants, IEnumerable<VariationGroupDto> variationGroups, string productCode)
        {
            var skuCode = variants?.FirstOrDefault(v => v.ProductId == productCode)?.ProductId;
            if (skuCode != null)
            {
                return skuCode;
            }

            var variationGroup = variationGroups?.FirstOrDefault(vg => vg.ProductId == productCode);
            if (variationGroup != null)
            {
                return variants?.FirstOrDefault(v => v.VariationValues?.Color == variationGroup.VariationValues?.Color)?.ProductId ?? variants?.FirstOrDefault()?.ProductId;
            }
            else
            {
                return variants?.FirstOrDefault()?.ProductId;
            }
        }

        /// <summary>
        /// Collects automatic promotions: adjustments with no coupon code, not the rewards id, and
        /// a negative price, with amounts flipped to positive. Order-level entries stay separate.
        /// Product-level entries are grouped by PromotionId and summed, so two items at -5 under
        /// one promotion give a single entry of 10. PromotionId must be non-null for Equals.
        /// </summary>
        public static IEnumerable<DiscountPromotion> GetPromotionsFromDto(BasketDto basket)
        {
            var basketPromos = basket.OrderPriceAdjustments?.
                                    Where(opa => string.IsNullOrEmpty(opa.CouponCode) && !opa.PromotionId.Equals(REWARDS_PROMO_ID) && opa.Price < 0).
                                    Select(opa => new DiscountPromotion { Id = opa.PromotionId, Amount = -(decimal)opa.Price })
                                    .ToList() ?? new List<DiscountPromotion>();

            var productPromos = basket.ProductItems?.
                Where(pi => pi.PriceAdjustments != null).
                SelectMany(pi => pi.PriceAdjustments.
                Where(opa => string.IsNullOrEmpty(opa.CouponCode) && !opa.PromotionId.Equals(REWARDS_PROMO_ID) && opa.Price < 0), (pi, pa) => pa).
                GroupBy(p => p.PromotionId, p => p.Price,
                (id, prices) =>
                    new DiscountPromotion { Id = id, Amount = -(decimal)prices.Sum() }) ?? Enumerable.Empty<DiscountPromotion>();

            // AddRange enumerates the lazy GroupBy here. Order-level and product-level entries
            // with the same id are not merged.
            basketPromos.AddRange(productPromos);

            return basketPromos;
        }

        /// <summary>
        /// Takes the first order-level adjustment carrying the rewards id, flips its sign and gives
        /// it a localized name. Null when there is none.
        /// </summary>
        public static Discount GetRewardsFromBasketDto(BasketDto basket)
        {
            var adjustment = basket.OrderPriceAdjustments?.FirstOrDefault(opa => opa.PromotionId.Equals(REWARDS_PROMO_ID));
            return adjustment == null ? null : new Discount
            {
                Amount = -(decimal)adjustment.Price,
                Name = LocalizationService.GetText("ObdenoListRewards"),
            };
        }

        /// <summary>
        /// Lazy. Each coupon item resolves its amount and promotion through
        /// GetCouponPriceAdjustment against the same basket.
        /// </summary>
        public static IEnumerable<DiscountCoupon> GetCouponsFromDto(BasketDto basket)
        {
            return basket.CouponItems?.Select(ci => GetCoupon(basket, ci)) ?? Enumerable.Empty<DiscountCoupon>();
        }

        /// <summary>
        /// Shipping discounts are flipped to positive amounts. A null input, or a null adjustment
        /// list on an item, yields an empty list.
        /// </summary>
        public static List<ShippingItem> GetShippingItemsFromDto(IEnumerable<ShippingItemDto> dtos)
        {
            return dtos?.Select(si => new ShippingItem
            {
               ShipmentId = si.ShipmentId,
               Discounts =  si.PriceAdjustments?.Select(pa => new DiscountShipping() { PromotionId = pa.PromotionId, Amount = -(decimal)pa.Price, Description = pa.ItemText, })?.ToList() ?? new List<DiscountShipping>()
            })?.ToList() ?? new List<ShippingItem>();
        }

        /// <summary>
        /// Assembles the bag from the basket DTO. Missing totals and item prices become 0.
        /// basket.Shipments is read without a null guard, so it must be present. Coupons,
        /// Promotions and Rewards each read the same basket adjustments through their own helpers.
        /// </summary>
        public static Bag GetBagFromDto(BasketDto basket)
        {
            return new Bag
            {
                BagId = basket.BasketId,
                Items = basket.ProductItems?.Select(pi => new BagItem
                {
                    Id = pi.ItemId,
                    ProductName = pi.ItemText,
                    SkuCode = pi.ProductId,
                    Quantity = pi.Quantity,
                    Price = (decimal)(pi.Price ?? 0),
                    Store = pi.FromStoreId != null ? new Store { Id = pi.FromStoreId } : null,
                    IsGift = GetIsGiftFromDto(pi),
                    IsGiftCard = pi.IsGiftCard,
                    ShipmentId = pi.ShipmentId,
                    GWPLineItem = GetGWPLineItemFromId(pi.BonusDiscountLineItemId, basket.BonusDiscountLineItems),
                    PromotionIds = GetPromotionIdsFromDto(pi)
                }).ToList() ?? new List<BagItem>(),
                Total = (decimal)(basket.OrderTotal ?? 0),
                SubTotal = (decimal)(basket.ProductTotal ?? 0),
                ShippingTotal = (decimal)(basket.ShippingTotal ?? 0),
                Tax = (decimal)(basket.TaxTotal ?? 0),
                SalesTax = (decimal)(basket.MerchandizeTotalTax ?? 0),
                Shipments = basket.Shipments.Select(s => GetShipmentFromDto(s)).ToList(),
                ShippingItems =  GetShippingItemsFromDto(basket.ShippingItems),
                Coupons = GetCouponsFromDto(basket).ToList() ?? new List<DiscountCoupon>(),
                Promotions = GetPromotionsFromDto(basket).ToList() ?? new List<DiscountPromotion>(),
                BillingAddress = basket.BillingAddress == null ? null : GetAddressFromDto(basket.BillingAddress),
                Rewards = GetRewardsFromBasketDto(basket),
                Payments = GetPaymentsFromDto(basket)?.ToList() ?? new List<Payment>(),
                CustomerEmail = basket.CustomerInfo?.Email,
                GWPLineItems = GetGWPLineItemsFromDto(basket.BonusDiscountLineItems),
                KlarnaSession = GetKlarnaSession(basket.EncryptedData),
                PlatformType = basket.GuesssPlatformType,
                PhoneNumber = basket.GuesssPhoneNumber
            };
        }

        /// <summary>
        /// The method name prefers Description over Name. ExpectedDelivery is parsed from the
        /// arrival window. A CollectPoint is built only when CollectPointId is non-empty. A missing
        /// ShippingTotal becomes the type's default.
        /// </summary>
        public static Shipment GetShipmentFromDto(ShipmentDto shipmentDto)
        {
            return new Shipment
            {
                Id = shipmentDto.ShipmentId,
                ShippingMethod = shipmentDto.ShippingMethod != null ? new ShippingMethod
                {
                    Id = shipmentDto.ShippingMethod.Id,
                    Name = shipmentDto.ShippingMethod.Description ?? shipmentDto.ShippingMethod.Name,
                    ExpectedDelivery = ParseExpectedDelivery(shipmentDto.ShippingMethod.EstimatedArrivalTime),
                    Rate = (decimal)shipmentDto.ShippingMethod.Price,
                    IsStorePickup = shipmentDto.ShippingMethod.StorePickupEnabled,
                    CollectPoint = !string.IsNullOrEmpty(shipmentDto.CollectPointId) ? new CollectPoint{
                        Id = shipmentDto.CollectPointId,
                        Name = shipmentDto.CollectPointName,
                        Network = shipmentDto.CollectPointNetwork,
                        Type = shipmentDto.CollectPointType
                    } : null
                } : null,
                ShippingTotal = shipmentDto.ShippingTotal ?? default,
                ShippingAddress = shipmentDto.ShippingAddress == null ? null : GetAddressFromDto(shipmentDto.ShippingAddress)
            };
        }

        /// <summary>
        /// Each API refinement starts with SelectedIndex -1, meaning nothing is chosen. A "Sort"
        /// refinement is always appended last, even with no sorting options. BuildRefineQuery
        /// recognizes that key and emits it as the sort parameter rather than as a refine_N.
        /// </summary>
        public static IEnumerable<Refinement> GetRefinementsFromDto(OcapiProductHitsDto dto)
        {
            var refinements = dto.Refinements?.Select(r => new Refinement
            {
                Title = r.Label,
                Key = r.AttributeId,
                Type = RefinementType.Filter,
                Options = r.Values?.Select(v => new RefinementOption { Text = v.Label, Value = v.Value }).ToList() ?? new List<RefinementOption>(),
                SelectedIndex = -1
            })?.ToList() ?? new List<Refinement>();
            refinements.Add(new Refinement
            {
                Title = LocalizationService.GetText("SortBy"),
                Key = "Sort",
                Type = RefinementType.Sort,
                Options = dto.SortingOptions?.Select(so => new RefinementOption { Text = so.Label, Value = so.Id }).ToList() ?? new List<RefinementOption>(),
                SelectedIndex = -1
            });
            return refinements;
        }

        /// <summary>
        /// Password and token come from the caller, not the DTO. A null Gender becomes 0 and a null
        /// PhoneHome becomes an empty string.
        /// </summary>
        public static User GetUserFromDto(OcapiUserDto dto, string password = null, string token = null)
        {
            return new User
            {
                Email = dto.Email,
                Password = password,
                FirstName = dto.FirstName,
                LastName = dto.LastName,
                CustomerNo = dto.CustomerNo,
                Token = token,
                CustomerId = dto.CustomerId,
                ContactId = dto.SSCCId,
                Gender = dto.Gender ?? 0,
                Phone = dto.PhoneHome ?? string.Empty,
                BirthDate = dto.Birthday,
                LoyaltyData = GetLoyaltyDataFromDto(dto)
            };
        }
        /// <summary>
        /// For RegionManager.US it reads the plain loyalty fields; for any other region it reads
        /// the CA-prefixed ones. Null points or awards fail the &gt; 0 test and give empty lists.
        /// An unparseable expiration becomes default(DateTime), parsed with the current culture.
        /// </summary>
        public static LoyaltyData GetLoyaltyDataFromDto(OcapiUserDto dto)
        {
            var region = RegionMgr.GetRegionCode();
            var cardNumber = region == RegionManager.US ? dto.LoyaltyCardNumber : dto.CALoyaltyCardNumber;
            var loyaltyLevel = region == RegionManager.US ? dto.LoyaltyLevel : dto.CALoyaltyLevel;
            var points = region == RegionManager.US ? dto.LoyaltyPoints : dto.CALoyaltyPoints;
            var awards = region == RegionManager.US ? dto.TotalAwards : dto.CATotalAwards;
            var expDate = region == RegionManager.US ? dto.RewardExpiration : dto.CARewardExpiration;
            return new LoyaltyData
            {
                CardNumber = cardNumber,
                LoyaltyAccount = new LoyaltyAccount
                {
                    LoyaltyLevel = loyaltyLevel ?? 0,
                    PointsBalances = points > 0 ? new List<PointsBalance> { new PointsBalance { Amount = points ?? 0, Type = "Earned" } } : Enumerable.Empty<PointsBalance>()
                },
                AwardAccount = new AwardAccount
                {
                    Coupons = awards > 0 ? new List<AwardCoupon> { new AwardCoupon { Amount = (decimal)awards, ExpirationDate = DateTime.TryParse(expDate, out DateTime d) ? d : default } } : Enumerable.Empty<AwardCoupon>()
                }
            };
        }

        /// <summary>
        /// Serializes one site entry holding one notification for the variation code. Note the
        /// argument order: this takes (code, siteId) but GetNotifyMe takes (siteId, code).
        /// </summary>
        public static string BuildNotifyMeList(string code, string siteId)
        {
            return JsonConvert.SerializeObject(new NotifyMeListDto
            {
                NotifyMe = new List<NotifyMeDto> { GetNotifyMe (siteId, code) }
            });
        }
        public static NotifyMeDto GetNotifyMe(string siteId, string code)
        {
            return new NotifyMeDto
            {
                Site = siteId,
                CustomerNotifications = new List<CustomerNotificationDto> { GetCustomerNotification(code) }
            };
        }

        /// <summary>
        /// The date uses ToString without a culture, so day and month names follow the current
        /// thread culture.
        /// </summary>
        public static CustomerNotificationDto GetCustomerNotification(string code)
        {
            return new CustomerNotificationDto
            {
                Language = RegionMgr.GetAppLanguage(),
                Country = RegionMgr.GetRegionCode(),
                Date = DateTime.Today.ToString("ddd MMM dd yyyy"),
                ProductVariationId = code
            };
        }

        /// <summary>
        /// Builds one SKU from a variant. Its color is matched by comparing the variant's color
        /// code with the "color" attribute values. Size is always created, even with a null value,
        /// while Dimension exists only when a drop value is present. Image keeps only the file name
        /// through StripUrl. ListPrice is salePrice when given, otherwise the variant's own price.
        /// </summary>
        private static Sku GetSkuFromDto(VariantDto variant, IEnumerable<ImageGroupDto> imageGroups, IEnumerable<VariationAttributeDto> variationAttributes, decimal? salePrice)
        {
            var colorImages = FindImages(variant, imageGroups);
            // Null checks on Id and Value let attributes or values without them be skipped instead
            // of throwing.
            var colorValue = variationAttributes?.FirstOrDefault(va => va.Id != null && va.Id.Equals("color"))?.Values?.FirstOrDefault(va => va.Value != null && va.Value.Equals(variant.VariationValues?.Color));
            return new Sku
            {
                Code = variant.ProductId,
                Color = colorValue == null ? null : GetColorFromDto(colorValue, imageGroups),
                Size = new ProductSizeDefinition { Value = variant.VariationValues?.Size, Sort = GetSizeSort(variant.VariationValues?.Size, variationAttributes) },
                Dimension = variant.VariationValues?.Drop != null 
                                    ? new ProductDimensionDefinition 
                                    {
                                            Value = variant.VariationValues.Drop,
                                            Sort = GetDimensionSort(variant.VariationValues.Drop, variationAttributes)
                                    }
                                    : null,
                Image = StripUrl(colorImages?.FirstOrDefault()?.Link),
                Price = variant.Price,
                ListPrice = salePrice ?? variant.Price,
                IsOrderable = variant.Orderable
            };
        }

        /// <summary>
        /// Yields one color definition per value of the "color" attribute. Unlike GetSkuFromDto,
        /// this does not null-check each attribute's Id.
        /// </summary>
        private static IEnumerable<ProductColorDefinition> GetColorsFromDto(IEnumerable<VariationAttributeDto> variationAttributes, IEnumerable<ImageGroupDto> imageGroups)
        {
            return variationAttributes?.FirstOrDefault(va => va.Id.Equals("color"))?.Values?.Select(v => GetColorFromDto(v, imageGroups)) ?? Enumerable.Empty<ProductColorDefinition>();
        }


        /// <summary>
        /// Keeps only size values present in the configured size list, ordered by their position
        /// there through SizeComparer. Sort is left unset. No "size" attribute gives an empty
        /// sequence.
        /// </summary>
        private static IEnumerable<ProductSizeDefinition> GetSizesFromDto(IEnumerable<VariationAttributeDto> variationAttributes)
        {
            var sizes = StaticConfigurationManager.GetSizes();
            IEnumerable<ProductSizeDefinition> productSize = variationAttributes?.FirstOrDefault(va => va.Id.Equals("size"))?.Values?
            .Select(v => new ProductSizeDefinition { Value = v.Value })?
            .Where(d => sizes.Any(s => s.Equals(d.Value)))?.OrderBy(s => s.Value, new SizeComparer());
	        return productSize ?? Enumerable.Empty<ProductSizeDefinition>();
        }

        /// <summary>
        /// Same as GetSizesFromDto but for the "drop" attribute, filtered and ordered against the
        /// same configured size list.
        /// </summary>
        private static IEnumerable<ProductDimensionDefinition> GetDimensionsFromDto(IEnumerable<VariationAttributeDto> variationAttributes)
        {
            var sizes = StaticConfigurationManager.GetSizes();
            IEnumerable<ProductDimensionDefinition> productDimension = variationAttributes?.FirstOrDefault(va => va.Id.Equals("drop"))?.Values?
            .Select(v => new ProductDimensionDefinition { Value = v.Value })?
            .Where(d => sizes.Any(s => s.Equals(d.Value)))?.OrderBy(s => s.Value, new SizeComparer());
			return productDimension ?? Enumerable.Empty<ProductDimensionDefinition>();
        }

        /// <summary>
        /// Returns the images of the first group with any value equal to the variant's color,
        /// without checking view type, unlike FindImagesForColor. Null when nothing matches.
        /// </summary>
        private static IEnumerable<OcapiImageDto> FindImages(VariantDto variant, IEnumerable<ImageGroupDto> imageGroups)
        {
            return imageGroups?.Where(ig => ig.VariationAttributes != null && ig.VariationAttributes.Any(va => va.Values != null && va.Values.Any(val => val.Value == variant.VariationValues?.Color)))?.FirstOrDefault()?.Images;
        }

        /// <summary>
        /// The attribute's Value becomes Code and its Name becomes the displayed Value.
        /// </summary>
        private static ProductColorDefinition GetColorFromDto(VariationAttributeValueDto v, IEnumerable<ImageGroupDto> imageGroups)
        {
            return new ProductColorDefinition
            {
                    Code = v.Value,
                    Value = v.Name,
                    Images = FindImagesForColor(v, imageGroups),
                    Swatches = FindSwatchesForColor(v, imageGroups)
            };
        }

        /// <summary>
        /// Rank is the count minus the index, so the first listed value ranks highest: with 4
        /// values, the second gives 4 - 1 = 3. The match is on Name, and a size that isn't found
        /// gives 0. variationAttributes must be non-null.
        /// </summary>
        private static int GetSizeSort(string size, IEnumerable<VariationAttributeDto> variationAttributes)
        {
            var sizeValues = variationAttributes.FirstOrDefault(va => va.Id.Equals("size"))?.Values?.ToList();
            var sizeValue = sizeValues?.FirstOrDefault(s => s.Name != null && s.Name.Equals(size));
            if(sizeValue != null)
            {
                return sizeValues.Count - sizeValues.IndexOf(sizeValue);
            }
            return 0;
        }

        /// <summary>
        /// Same ranking as GetSizeSort, applied to the "drop" attribute.
        /// </summary>
        private static int GetDimensionSort(string drop, IEnumerable<VariationAttributeDto> variationAttributes)
        {
            var dropValues = variationAttributes.FirstOrDefault(va => va.Id.Equals("drop"))?.Values?.ToList();
            var dropValue = dropValues?.FirstOrDefault(s => s.Name != null && s.Name.Equals(drop));
            if(dropValue != null)
            {
                return dropValues.Count - dropValues.IndexOf(dropValue);
            }
            return 0;
        }


        /// <summary>
        /// Keeps the last path segment: ".../images/abc.jpg" gives "abc.jpg". A query string stays
        /// attached, and null gives null.
        /// </summary>
        private static string StripUrl(string fullUrl)
        {
            return fullUrl?.Split('/').LastOrDefault();
        }

        /// <summary>
        /// Among the groups carrying the color's value, takes the first one that satisfies pred and
        /// returns its image links. An empty sequence results when none match.
        /// </summary>
        private static IEnumerable<string> FindImagesForColor(VariationAttributeValueDto color, IEnumerable<ImageGroupDto> imageGroups, Func<ImageGroupDto, bool> pred)
        {
            return imageGroups?.Where(ig => ig.VariationAttributes != null && ig.VariationAttributes.Any(va => va.Values != null && va.Values.Any(val => val.Value == color.Value)))
                .FirstOrDefault(pred)?.Images?.Select(i => i.Link) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Large images only.
        /// </summary>
        private static IEnumerable<string> FindImagesForColor(VariationAttributeValueDto color, IEnumerable<ImageGroupDto> imageGroups)
        {
            return FindImagesForColor(color, imageGroups, ig => ig.ViewType == "large");
        }

        /// <summary>
        /// Swatch images only.
        /// </summary>
        private static IEnumerable<string> FindSwatchesForColor(VariationAttributeValueDto color, IEnumerable<ImageGroupDto> imageGroups)
        {
            return FindImagesForColor(color, imageGroups, ig => ig.ViewType == "swatch");
        }

        /// <summary>
        /// Order payments keep only id, method and amount; no card or gift card details are mapped.
        /// </summary>
        private static Payment GetPaymentFromDto(OrderPaymentDto paymentDto)
        {
            return new Payment
            {
                PaymentMethodId = paymentDto.PaymentMethodId,
                Id = paymentDto.PaymentInstrumentId,
                Amount = paymentDto.Amount
            };
        }

        /// <summary>
        /// Uses the first shipment that isn't store pickup. A shipment without a method counts as
        /// not pickup.
        /// </summary>
        private static DateTime GetDeliveryByFromDto(IEnumerable<ShipmentDto> shipments)
        {
            var expectedDelivery = shipments?.FirstOrDefault(s => !(s.ShippingMethod?.StorePickupEnabled ?? false))?.ShippingMethod?.EstimatedArrivalTime;
            return ParseExpectedDelivery(expectedDelivery);
        }

        /// <summary>
        /// ProductId fills both ProductCode and SkuCode, and every line starts PENDING.
        /// UnitItemDiscount sums adjustment prices with their sign kept, unlike the promotion
        /// helpers, which negate them.
        /// </summary>
        private static OrderProduct GetProductItemFromDto(BasketItemDto itemDto)
        {
            return new OrderProduct
            {
                ProductCode = itemDto.ProductId,
                SkuCode = itemDto.ProductId,
                ProductName = itemDto.ItemText,
                Unit = itemDto.Quantity,
                Status = new OrderStatus(OrderStatusEnum.PENDING),
                UnitPrice = (decimal)itemDto.Price,
                UnitItemDiscount = itemDto.PriceAdjustments == null ? decimal.Zero : (decimal) itemDto.PriceAdjustments.Sum   (x => x.Price)
            };
        }

        /// <summary>
        /// Returns input unchanged when PhoneNumberValidator accepts it. Otherwise keeps the
        /// digits; with ten or more, the first ten are grouped 3-3-4 and the rest dropped. An
        /// eleven-digit input starting with a country digit therefore shifts every group by one.
        /// Fewer than ten digits, or null, gives an empty string.
        /// </summary>
        private static string FormatPhoneNumber(string input)
        {
            if (input != null)
            {
                if (PhoneNumberValidator.IsValid(input))
                {
                    return input;
                }
                // Lazy. Count and each Take or Skip re-enumerate the input, which is fine for a
                // short string.
                var numbersOnly = input.Where(c => char.IsDigit(c));
                if (numbersOnly.Count() >= 10)
                {
                    var part1 = new string(numbersOnly.Take(3).ToArray());
                    var part2 = new string(numbersOnly.Skip(3).Take(3).ToArray());
                    var part3 = new string(numbersOnly.Skip(6).Take(4).ToArray());
                    return $"{part1}-{part2}-{part3}";
                }
                else
                    return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends a refine_N pair for each non-sort refinement with a selection, starting at 2
        /// because refine_1 holds the category. Then the selected sort option is appended as sort.
        /// The list must contain a "Sort" refinement, as GetRefinementsFromDto ensures, because its
        /// Options are read without a null check.
        /// </summary>
        private static string BuildRefineQuery(IEnumerable<Refinement> refinements)
        {
            var q = string.Empty;
            var index = 2;
            foreach (var r in refinements)
            {
                if (r.SelectedIndex >= 0 && r.Key != "Sort")
                {
                    var o = r.Options[r.SelectedIndex];
                    // index advances only when a pair is emitted, so the numbers stay contiguous:
                    // a selected "color" option "red" gives "&refine_2=color=red".
                    q += $"&refine_{index++}={r.Key}={o.Value}";
                }
            }
            var sortOption = refinements.FirstOrDefault(r => r.Key == "Sort");
            if (sortOption.Options != null && sortOption.SelectedIndex >= 0)
            {
                var so = sortOption.Options[sortOption.SelectedIndex];
                if (!string.IsNullOrEmpty(so.Value))
                {
                    q += $"&sort={so.Value}";
                }
            }
            return q;
        }

        /// <summary>
        /// Expands length specs into a flat list: "13-16" gives 13, 14, 15, 16, and "19" gives 19.
        /// Malformed entries are skipped, and a reversed range such as "16-13" adds nothing.
        /// </summary>
        private static IEnumerable<int> ParseNumberLengths(IEnumerable<string> prefixes)
        {

            if (prefixes == null)
            {
                return Enumerable.Empty<int>();
            }
            var numberLengths = new List<int>();
            foreach (var prefix in prefixes)
            {
                if (prefix.Contains("-"))
                {
                    var bounds = prefix.Split('-');
                    if (bounds.Length == 2 && int.TryParse(bounds[0], out int min) && int.TryParse(bounds[1], out int max))
                    {
                        for (var i = min; i <= max; i++)
                        {
                            numberLengths.Add(i);
                        }
                    }
                }
                else
                {
                    if (int.TryParse(prefix, out int number))
                    {
                        numberLengths.Add(number);
                    }
                }
            }
            return numberLengths;
        }

        /// <summary>
        /// Keeps ranges as Min/Max pairs: "51-55" gives Min 51, Max 55. A single value gets Max 0,
        /// so "4" gives Min 4, Max 0. Malformed entries are skipped.
        /// </summary>
        private static IEnumerable<NumberPrefix> ParseNumberPrefixes(IEnumerable<string> prefixes)
        {
            if (prefixes == null)
            {
                return Enumerable.Empty<NumberPrefix>();
            }
            var numberPrefixList = new List<NumberPrefix>();
            foreach (var prefix in prefixes)
            {
                if (prefix.Contains("-"))
                {
                    var bounds = prefix.Split('-');
                    if (bounds.Length == 2 && int.TryParse(bounds[0], out int min) && int.TryParse(bounds[1], out int max))
                    {
                        numberPrefixList.Add(new NumberPrefix { Min = min, Max = max });
                    }
                }
                else
                {
                    if (int.TryParse(prefix, out int number))
                    {
                        numberPrefixList.Add(new NumberPrefix { Min = number, Max = 0 });
                    }
                }
            }
            return numberPrefixList;
        }

        /// <summary>
        /// Drops everything before the first occurrence of ImageBaseUrl and replaces BAD_ESCAPE
        /// with a space. Returns null for an empty URL or one without the base URL, which lets
        /// GetCategoryFromDto fall back to its placeholders.
        /// </summary>
        private static string RepairCategoryImageUrl(string imageUrl)
        {
            if (!string.IsNullOrEmpty(imageUrl))
            {
                var imageUrlIndex = imageUrl.IndexOf(StaticConfigurationManager.ImageBaseUrl);
                if (imageUrlIndex > -1)
                {
                    var resource = imageUrl.Substring(imageUrlIndex, imageUrl.Length - imageUrlIndex);
                    return resource.ReplaceWith(BAD_ESCAPE, " ");
                }
            }
            return null;
        }


        /// <summary>
        /// The card body carries only the security code.
        /// </summary>
        private static Dictionary<string, object> GetBodyFromCreditCard(CreditCard creditCard)
        {
            return new Dictionary<string, object>
            {
                ["security_code"] = creditCard.SecurityCode
            };
        }

        /// <summary>
        /// Choice items are the bonus products' ids. dto must be non-null.
        /// </summary>
        private static GWPLineItem GetGWPLineItemFromDto(BonusDiscountLineItemDto dto)
        {
            return new GWPLineItem
            {
                Id = dto.Id,
                GWPChoiceItems = dto.BonusProducts?.Select(bp => bp.ProductId)?.ToList() ?? Enumerable.Empty<string>()
            };

        }

        /// <summary>
        /// True only when an applied discount exists and its type is one of GwpDiscountTypes.
        /// </summary>
        private static bool IsGwp(PriceAdjustmentDto priceAdjustment)
        {
            return priceAdjustment.AppliedDiscount != null && GwpDiscountTypes.Any(gwp => gwp.Equals(priceAdjustment.AppliedDiscount.Type));
        }

        /// <summary>
        /// Inverse of GetPaymentDto for basket payments. Credit cards rebuild a masked card with an
        /// expiry string. Gift cards decode the twice-encoded PIN. PAYPAL carries its token, and
        /// any other method only id, method and amount.
        /// </summary>
        private static Payment GetPaymentFromDto(PaymentDto paymentDto)
        {
            if (paymentDto.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
            {
                return new Payment
                {
                    Id = paymentDto.PaymentInstrumentId,
                    PaymentMethodId = paymentDto.PaymentMethodId,
                    Amount = paymentDto.Amount,
                    PaymentCard = new CreditCard
                    {
                        Number = paymentDto.PaymentCard.MaskedNumber,
                        CardType = paymentDto.PaymentCard.CardType,
                        ExpirationDate = FormatExpirationDate(paymentDto.PaymentCard.ExpirationMonth, paymentDto.PaymentCard.ExpirationYear)
                    }
                };
            }
            if (paymentDto.PaymentMethodId.Equals(PaymentMethod.GIFT_CARD))
            {
                // Two Base64 layers are removed in the reverse of the encoding order. EncodedPin
                // must be valid Base64, or FromBase64String throws a FormatException.
                var encodedPinBytes = Convert.FromBase64String(paymentDto.EncodedPin);
                var encodedPin = Encoding.UTF8.GetString(encodedPinBytes, 0, encodedPinBytes.Length);

                var pinBytes = Convert.FromBase64String(encodedPin);
                var pin = Encoding.UTF8.GetString(pinBytes, 0, pinBytes.Length);
                // The balance is parsed with currency styles in the Locale culture, matching how
                // it was sent. An unparseable value becomes zero.
                var balance = decimal.TryParse(paymentDto.GiftCardBalance, NumberStyles.Currency, CultureInfo.CreateSpecificCulture(Locale), out decimal d) ? d : decimal.Zero;
                return new Payment
                {
                    Id = paymentDto.PaymentInstrumentId,
                    PaymentMethodId = paymentDto.PaymentMethodId,
                    Amount = paymentDto.Amount,
                    GiftCard = new GiftCard
                    {
                        CardNumber = paymentDto.GiftCardNumber,
                        PinNumber = pin,
                        Balance = balance
                    }
                };
            }
            if (paymentDto.PaymentMethodId.Equals(PaymentMethod.PAYPAL))
            {
                return new Payment
                {
                    Id = paymentDto.PaymentInstrumentId,
                    PaymentMethodId = paymentDto.PaymentMethodId,
                    Amount = paymentDto.Amount,
                    Token = paymentDto.PaypalToken,
                };
            }
            return new Payment
            {
                Id = paymentDto.PaymentInstrumentId,
                PaymentMethodId = paymentDto.PaymentMethodId,
                Amount = paymentDto.Amount,
            };
        }

        /// <summary>
        /// IsApplied compares StatusCode with "applied", ignoring case; StatusCode must be
        /// non-null. Without a matching adjustment, PromotionId is null and Amount is 0; otherwise
        /// Amount is the adjustment with its sign flipped.
        /// </summary>
        private static DiscountCoupon GetCoupon(BasketDto basket, CouponItemDto couponDto)
        {
            PriceAdjustmentDto priceAdjustment = GetCouponPriceAdjustment(couponDto.Code, basket);
            return new DiscountCoupon
            {
                Id = couponDto.CouponItemId,
                PromotionId = priceAdjustment?.PromotionId,
                Name = couponDto.Code,
                Code = couponDto.Code,
                IsApplied = couponDto.StatusCode.Equals("applied", StringComparison.InvariantCultureIgnoreCase),
                Amount = -(decimal)(priceAdjustment?.Price ?? 0),
            };
        }

        /// <summary>
        /// Prefers an order-level adjustment for the code. Otherwise it groups the product-level
        /// adjustments by promotion, sums them and returns the first group: a coupon giving -3 and
        /// -2 on two items under one promotion yields Price -5.
        /// </summary>
        private static PriceAdjustmentDto GetCouponPriceAdjustment(string code, BasketDto basket)
        {
            var basketCoupon = basket.OrderPriceAdjustments?.FirstOrDefault(opa => IsCouponAdjustment(opa, code));

            if (basketCoupon != null)
            {
                return basketCoupon;
            }

            var productsCouponAdjustments = basket.ProductItems?.
                                    Where(pi => pi.PriceAdjustments != null).
                                    SelectMany(pi => pi.PriceAdjustments.
                                    Where(pa => IsCouponAdjustment(pa, code)), (pi, pa) => pa).
                                    GroupBy(p => p.PromotionId, p => p.Price,
                                        (id, prices) =>
                                        new PriceAdjustmentDto { PromotionId = id, Price = prices.Sum() });

            return productsCouponAdjustments?.FirstOrDefault();
        }

        /// <summary>
        /// Exact, case-sensitive ordinal match; an adjustment without a coupon code never matches.
        /// </summary>
        private static bool IsCouponAdjustment(PriceAdjustmentDto adjustment, string couponCode)
        {
            return !string.IsNullOrEmpty(adjustment.CouponCode) && adjustment.CouponCode.Equals(couponCode);
        }

        /// <summary>
        /// Uses day 1 of the month and throws if month is outside 1–12. In a .NET custom format,
        /// '/' is the culture's date separator, so the output follows the current culture.
        /// </summary>
        private static string FormatExpirationDate(int month, int year)
        {
            var expirationDate = new DateTime(year, month, 1);
            return expirationDate.ToString(DATE_FORMAT);
        }

        /// <summary>
        /// Deserializes EncryptedData and returns a session only when it holds a Klarna object.
        /// Empty input gives null, and invalid JSON makes JsonConvert throw, since nothing here
        /// catches it.
        /// </summary>
        private static KlarnaSession GetKlarnaSession(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                var details = JsonConvert.DeserializeObject<KlarnaDto>(json);
                if (details.Klarna != null)
                {
                    return new KlarnaSession
                    {
                        SessionId = details.Klarna.SessionId,
                        ClientToken = details.Klarna.ClientToken
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Materialized. A null input gives an empty sequence.
        /// </summary>
        private static IEnumerable<GWPLineItem> GetGWPLineItemsFromDto(IEnumerable<BonusDiscountLineItemDto> discountLineItems)
        {
            var gwpLineItems = discountLineItems?.Select(bdli => GetGWPLineItemFromDto(bdli))?.ToList();
            return gwpLineItems ?? Enumerable.Empty<GWPLineItem>();
        }

        /// <summary>
        /// Returns null when either the id or the list is null. Otherwise it maps the first bonus
        /// line with a matching id.
        /// </summary>
        public static GWPLineItem GetGWPLineItemFromId(string Id, IEnumerable<BonusDiscountLineItemDto> discountLineItems)
        {
            return Id != null && discountLineItems != null
                ? GetGWPLineItemFromDto(discountLineItems.FirstOrDefault(bdli => bdli.Id == Id))
                : null;
        }

        /// <summary>
        /// False when the item has no adjustments at all.
        /// </summary>
        private static bool GetIsGiftFromDto(BasketItemDto item)
        {
            var promotions = item.PriceAdjustments;
            if (promotions == null)
            {
                return false;
            }
            return promotions.Any(IsGwp);
        }

        /// <summary>
        /// Despite its general role, only the promotion ids of GWP adjustments are returned.
        /// </summary>
        private static IEnumerable<string> GetPromotionIdsFromDto(BasketItemDto item)
        {
            var promotions = item.PriceAdjustments;
            return promotions?.Where(IsGwp).Select(p => p.PromotionId).ToList() ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Lazy. Each basket instrument is mapped by GetPaymentFromDto(PaymentDto).
        /// </summary>
        private static IEnumerable<Payment> GetPaymentsFromDto(BasketDto basket)
        {
            var payments = basket.PaymentInstruments?.Select(pi => GetPaymentFromDto(pi));
            return payments ?? Enumerable.Empty<Payment>();
        }

        /// <summary>
        /// ListPrice is the highest price-book value and Price the lowest. Prices of 80 and 60 give
        /// ListPrice 80, Price 60 and IsSale true. A single price gives equal values and no sale,
        /// and missing prices give 0 for both. A "set" hit stores its own id as EnsembleId.
        /// </summary>
        private static Product GetProductFromDto(ProductHitDto productDto)
        {
            var product = new Product { Name = productDto.ProductName, Code = productDto.ProductId };
            product.ThumbnailUrl = productDto.Image?.Link.ReplaceWith(BAD_ESCAPE, " ") ?? string.Empty;
            product.ListPrice = (decimal)(productDto.Prices?.Values?.Max() ?? 0);
            product.Price = (decimal)(productDto.Prices?.Values?.Min() ?? 0);
            product.EnsembleId = productDto.HitType == "set" ? productDto.ProductId : null;
            product.IsSale = product.Price < product.ListPrice;
            return product;
        }

        /// <summary>
        /// Expects a JSON array of per-country entries. True only when the current region's entry
        /// ends after today, and false when there is no entry or no string. Malformed JSON is
        /// logged and treated as coming soon.
        /// </summary>
        private static bool GetIsComingSoon(string comingSoonJson)
        {
            if (string.IsNullOrEmpty(comingSoonJson))
            {
                return false;
            }
            try
            {
                var values = JsonConvert.DeserializeObject<IEnumerable<ComingSoonDto>>(comingSoonJson);
                var jsonCountryComingSoon = values.FirstOrDefault(cs => cs.CountryCode == RegionMgr.GetRegionCode());
                return jsonCountryComingSoon != null && DateTime.Today < jsonCountryComingSoon.EndDate;
            }
            catch (Exception ex)
            {
                Logging.LogError("error deserializing ComingSoon JSON", ex);
                return true;
            }
        }

        /// <summary>
        /// VariationValues must be non-null.
        /// </summary>
        private static VariationGroup GetVariationGroupFromDto(VariationGroupDto dto)
        {
            return new VariationGroup
            {
                Code = dto.ProductId,
                Color = dto.VariationValues.Color
            };
        }

        /// <summary>
        /// Orders values by their index in the configured size list. Values not in the list get -1
        /// and sort before every listed value. A null list makes all values compare equal, and
        /// LINQ's stable OrderBy then keeps the incoming order.
        /// </summary>
        private class SizeComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Read again on every comparison, so a sort of n values reads the configuration
                // many times.
                var sizes = StaticConfigurationManager.GetSizes();
                if (sizes != null)
                {
                    var xPos = sizes.IndexOf(x);
                    var yPos = sizes.IndexOf(y);
                    if (xPos < yPos)
                    {
                        return -1;
                    }
                    else if (xPos > yPos)
                    {
                        return 1;
                    }
                }
                return 0;
            }
        }
    }
}
