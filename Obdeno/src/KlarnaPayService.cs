 /*
  * Builds a Klarna checkout for the current bag. InitializeSession creates or refreshes the
  * server-side Klarna session and records the resulting payment id. Authorize sends an order
  * description to the platform implementation and then waits. FinishAuthorization, called back
  * with the outcome, stores the token and releases that wait. The wait is a shared static
  * TaskCompletionSource, so the expected order is InitializeSession, then Authorize, then
  * FinishAuthorization. Order data is flattened into Klarna order lines whose amounts are integer
  * minor units.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public static class KlarnaPayService
    {
        /// <summary>
        /// Recreated by InitializeSession for each checkout; Authorize awaits it and
        /// FinishAuthorization or a failed initialization completes it, so Authorize before
        /// InitializeSession awaits whatever source is current.
        /// </summary>
        static TaskCompletionSource<bool> _authCompletionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// Each value is the constant's own name, produced by nameof.
        /// </summary>
        public const string KLARNA_FAILED = nameof(KLARNA_FAILED);
        public const string KLARNA_LOADED = nameof(KLARNA_LOADED);

        /// <summary>
        /// Used as the Type of every discount order line and as the Name of gift-with-purchase
        /// lines.
        /// </summary>
        private const string DISCOUNT = "discount";
        
        #region SERVICES
        
        /// <summary>
        /// Each service property resolves from the container on every access rather than caching an
        /// instance.
        /// </summary>
        private static BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private static BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        #endregion SERVICES

        /// <summary>
        /// Reads the bag manager's current bag each time; null when that bag holds no Klarna
        /// payment.
        /// </summary>
        public static Payment KlarnaPayment
            => BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId == PaymentMethod.KLARNA);

        /// <summary>
        /// Returns false for guests without touching billing; for logged-in users billing is
        /// initialized before its payment-method list is checked.
        /// </summary>
        public static async Task<bool> IsEnabled()
        {
            if (await UserMgr.IsLoggedIn() == false)
                return false;

            await BillingMgr.Initialize();
            return BillingMgr.PaymentMethods.Any(pm => pm.Id == PaymentMethod.KLARNA);
        }

        /// <summary>
        /// Platform side that presents Klarna; when null, Authorize sends nothing and waits until
        /// something else completes the source.
        /// </summary>
        public static IKlarnaPayServiceImp KlarnaPayImp { get; set; }

        public static async Task<bool> InitializeSession()
        {
            // A fresh source per session means a result from an earlier checkout cannot satisfy
            // the next Authorize.
            _authCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                var bag = await CreateOrReuseSession();
                // The server's bag is stored first; the id of its Klarna payment is then copied
                // onto the payment that KlarnaPayment finds, and is null if the returned bag has
                // none.
                await BagMgr.UpdateBag(bag);
                var klarnaPayment = bag.Payments.FirstOrDefault(p => p.PaymentMethodId == PaymentMethod.KLARNA);
                KlarnaPayment.Id = klarnaPayment?.Id;

                Logging.Log($"Klarna SessionId: {bag.KlarnaSession?.SessionId}");
                Logging.Log($"KlarnaPayment Id: {klarnaPayment?.Id}");

                return true;
            }
            catch(Exception ex)
            {
                // Any failure during setup completes the wait with false, so an Authorize awaiting
                // this source returns false instead of hanging.
                _authCompletionSource.TrySetResult(false);
                Logging.LogError("Error initializing Klarna session", ex);
            }

            return false;
        }

        public static async Task<bool> Authorize()
        {
            // The session is refreshed on the server before the payload is built; a null user
            // gives an empty email in the addresses.
            await OcapiApi.UpdateKlarnaSession(BagMgr.MyBag.BagId);
            var user = await UserMgr.GetUser(false);
            var klarnaDto = await GetPaymentDto(user?.Email);
            KlarnaPayImp?.Authorize(klarnaDto);
            
            // Completes only when FinishAuthorization or a failed InitializeSession sets the
            // result.
            return await _authCompletionSource.Task;
        }

        public static void FinishAuthorization(bool approved, string authToken)
        {
            // Token and amount are stored only for an approved result with a Klarna payment
            // present; a decline just completes the wait with false.
            if (approved && KlarnaPayment != null)
            {
                KlarnaPayment.Token = authToken;
                KlarnaPayment.Amount = BagMgr.PaymentAmount;
            }

            // TrySetResult keeps the first result and ignores later calls instead of throwing.
            _authCompletionSource.TrySetResult(approved);
        }

        public static async Task<KlarnaPaymentDto> GetPaymentDto(string email)
        {
            var dto = new KlarnaPaymentDto();
            dto.PurchaseCountry = RegionMgr.GetRegionCode() ?? string.Empty;
            dto.PurchaseCurrency = RegionMgr.CurrencyCode ?? string.Empty;
            dto.Locale = RegionMgr.GetAppCulture()?.ToLower() ?? string.Empty;
            // The billing address is sent with every field empty, country included; the shipping
            // address carries the default shipment's address, the email and the region code as
            // country.
            dto.BillingAddress = GetAddressDto(null, null, null);
            dto.ShippingAddress = GetAddressDto(BagMgr.DefaultShipment?.ShippingAddress, email, RegionMgr.GetRegionCode());
            // Amounts go through Format, so a payment amount of 42.50 is sent as 4250.
            dto.OrderAmount = Format(BagMgr.PaymentAmount);
            dto.OrderTaxAmount = Format(BagMgr.MyBag.Tax);
            dto.OrderLines = await GetOrderLineDtos();
            return dto;
        }

        private static async Task<Bag> CreateOrReuseSession()
        {
            var serverBag = await BagMgr.GetServerBag();
            var serverKlarnaPayment = serverBag.Payments.FirstOrDefault(p => p.PaymentMethodId == PaymentMethod.KLARNA);
            var sessionId = BagMgr.MyBag.KlarnaSession?.SessionId;
            // Reuse needs both a non-empty session id on the local bag and a Klarna payment on the
            // server bag; if either is missing, payments are cleared and a new session is created.
            return !string.IsNullOrEmpty(sessionId) && serverKlarnaPayment != null
                ? await ReuseSession()
                : await CreateSession();
        }

        private static async Task<Bag> CreateSession()
        {
            // KlarnaPayment is read only after the clear has completed.
            await BagMgr.ClearPayments(null);
            return await OcapiApi.InitializeKlarnaSession(KlarnaPayment, BagMgr.MyBag.BagId);
        }

        private static async Task<Bag> ReuseSession()
        {
            return await OcapiApi.UpdateKlarnaSession(BagMgr.MyBag.BagId);
        }

        private static KlarnaAddressDto GetAddressDto(Address address, string email, string region)
        {
            return new KlarnaAddressDto
            {
                Title = string.Empty,
                Email = email ?? string.Empty,
                GivenName = address?.FirstName ?? string.Empty,
                FamilyName = address?.LastName ?? string.Empty,
                Phone = address?.Phone ?? string.Empty,
                StreetAddress = address?.StreetAddress ?? string.Empty,
                StreetAddress2 = address?.AptSuite ?? string.Empty,
                City = address?.City ?? string.Empty,
                Region = address?.StateProvince ?? string.Empty,
                PostalCode = address?.PostalCode ?? string.Empty,
                Country = region ?? string.Empty
            };
        }

        /// <summary>
        /// Lines come in a fixed order: items, discounts, gift cards, a shipping fee when a method
        /// is set, then a sales-tax line that is added even when tax is zero.
        /// </summary>
        private static async Task<IEnumerable<KlarnaOrderLineDto>> GetOrderLineDtos()
        {
            var physicalItems = GetPhysicalOrderLineDtos();
            var discountItems = await GetDiscountOrderLineDtos();
            var giftCards = GetGiftCardOrderLineDtos();
            var allOrderLineDtos = new List<KlarnaOrderLineDto>(physicalItems.Concat(discountItems).Concat(giftCards));

            var shippingMethod = BagMgr.DefaultShipment?.ShippingMethod;
            if (shippingMethod != null)
                allOrderLineDtos.Add(GetShippingFeeOrderLineDto(shippingMethod));
            allOrderLineDtos.Add(GetSalesTaxOrderLineDto());
            return allOrderLineDtos;
        }

        private static IEnumerable<KlarnaOrderLineDto> GetPhysicalOrderLineDtos()
        {
            // The total is formatted from quantity times price, so 3 at 19.99 gives 59.97 and then
            // 5997.
            return BagMgr.MyBag.Items.Select(i => new KlarnaOrderLineDto
            {
                Type = "physical",
                Reference = i.SkuCode ?? string.Empty,
                Name = i.ProductName ?? string.Empty,
                Quantity = i.Quantity,
                UnitPrice = Format(i.Price),
                TotalAmount = Format(i.Quantity * i.Price),
                MerchantData = string.Empty
            });
        }

        /// <summary>
        /// Discounts are ordered shipping, promotion, gift-with-purchase, coupon, then one rewards
        /// line only when the bag has rewards.
        /// </summary>
        private static async Task<IEnumerable<KlarnaOrderLineDto>> GetDiscountOrderLineDtos()
        {
            var shippingDiscounts = GetShippingDiscountOrderLineDtos();
            var promotionDiscounts = await GetPromotionDiscountOrderLineDtos();
            var gwpDiscounts = GetGWPDiscountOrderLineDtos();
            var couponDiscounts = GetCouponDiscountOrderLineDtos();
            var allDiscounts = new List<KlarnaOrderLineDto>(
                shippingDiscounts.Concat(promotionDiscounts).Concat(gwpDiscounts).Concat(couponDiscounts));

            if (BagMgr.MyBag.Rewards != null)
                allDiscounts.Add(GetRewardsDiscountOrderLineDtos());

            return allDiscounts;
        }

        private static IEnumerable<KlarnaOrderLineDto> GetShippingDiscountOrderLineDtos()
        {
            // Amounts are negated so discounts reduce the order total; a 5.00 discount becomes
            // -500.
            return BagMgr.ShippingDiscounts.Select(d => new KlarnaOrderLineDto
            {
                Type = DISCOUNT,
                Reference = d.PromotionId,
                Name = d.Description,
                Quantity = 1,
                MerchantData = string.Empty,
                UnitPrice = Format(-d.Amount),
                TotalAmount = Format(-d.Amount)
            });
        }

        private static async Task<IEnumerable<KlarnaOrderLineDto>> GetPromotionDiscountOrderLineDtos()
        {
            return (await DiscountManager.GetPromotions()).Select(p => new KlarnaOrderLineDto
            {
                Type = DISCOUNT,
                Reference = p.Id,
                Name = p.Description,
                Quantity = 1,
                MerchantData = string.Empty,
                UnitPrice = Format(-p.Amount),
                TotalAmount = Format(-p.Amount)
            });
        }

        private static IEnumerable<KlarnaOrderLineDto> GetGWPDiscountOrderLineDtos()
        {
            // Gift lines leave UnitPrice and TotalAmount unset and take the item's first promotion
            // id, or the default when it has none.
            return BagMgr.MyBag.Items.Where(i => i.IsGift)
                .Select(i => new KlarnaOrderLineDto
                {
                    Type = DISCOUNT,
                    Name = DISCOUNT,
                    Reference = i.PromotionIds.FirstOrDefault(),
                    Quantity = 1,
                    MerchantData = string.Empty
                });
        }

        private static IEnumerable<KlarnaOrderLineDto> GetCouponDiscountOrderLineDtos()
        {
            return BagMgr.MyBag.Coupons.Select(c => new KlarnaOrderLineDto
            {
                Type = DISCOUNT,
                Name = c.Name,
                Reference = c.PromotionId,
                Quantity = 1,
                MerchantData = string.Empty,
                UnitPrice = Format(-c.Amount),
                TotalAmount = Format(-c.Amount)
            });
        }

        /// <summary>
        /// Called only when Rewards is non-null; its amount is negated like the other discounts.
        /// </summary>
        private static KlarnaOrderLineDto GetRewardsDiscountOrderLineDtos()
        {
            return new KlarnaOrderLineDto
            {
                Type = DISCOUNT,
                Reference = "loyaltyPoints",
                Name = BagMgr.MyBag.Rewards.Name,
                Quantity = 1,
                MerchantData = string.Empty,
                UnitPrice = Format(-BagMgr.MyBag.Rewards.Amount),
                TotalAmount = Format(-BagMgr.MyBag.Rewards.Amount)
            };
        }

        /// <summary>
        /// The shipping rate is sent as a positive line with quantity 1.
        /// </summary>
        private static KlarnaOrderLineDto GetShippingFeeOrderLineDto(ShippingMethod shippingMethod)
        {
            return new KlarnaOrderLineDto
            {
                Type = "shipping_fee",
                Name = shippingMethod.Name ?? string.Empty,
                Reference = shippingMethod.Id ?? string.Empty,
                Quantity = 1,
                UnitPrice = Format(shippingMethod.Rate),
                TotalAmount = Format(shippingMethod.Rate),
                MerchantData = string.Empty
            };
        }

        /// <summary>
        /// Tax is sent as its own positive line, since item prices carry no tax here.
        /// </summary>
        private static KlarnaOrderLineDto GetSalesTaxOrderLineDto()
        {
            return new KlarnaOrderLineDto
            {
                Type = "sales_tax",
                Name = "Sales Tax",
                Reference = "Sales Tax",
                Quantity = 1,
                UnitPrice = Format(BagMgr.MyBag.Tax),
                TotalAmount = Format(BagMgr.MyBag.Tax),
                MerchantData = string.Empty,
            };
        }

        private static IEnumerable<KlarnaOrderLineDto> GetGiftCardOrderLineDtos()
        {
            // Gift cards become negative store-credit lines; the reference keeps characters 13 to
            // 16 of the card number behind twelve asterisks, so the number must be at least 16
            // characters or Substring throws.
            return BagMgr.GiftCards.Select(gc => new KlarnaOrderLineDto
            {
                Type = "store_credit",
                Name = "Gift Certificate",
                Reference = $"************{gc.CardNumber.Substring(12, 4)}",
                Quantity = 1,
                UnitPrice = Format(-gc.Amount),
                TotalAmount = Format(-gc.Amount),
                MerchantData = string.Empty,
            });
        }

        /// <summary>
        /// Converts to minor units by multiplying by 100 and truncating toward zero: 12.345 gives
        /// 1234 and -0.999 gives -99; a result outside the int range throws OverflowException.
        /// </summary>
        private static int Format(decimal number) => (int)(number * 100);
    }
}
