/*
 * Runs the checkout screen sequence as a chain of static async steps. Each public step presents a
 * page through the checkout navigation service, awaits what the user chose, writes it into the
 * bag, billing, payment or shipping managers, and usually ends back on the checkout sheet. Payment
 * selection dispatches on the payment method id. Order placement picks the payment source from the
 * bag's payments in a fixed priority and hands off to PlaceOrderManager. MessagingCenter start and
 * finish messages bracket payment selection and order placement, and several steps loop by calling
 * themselves again after a cancel or a failed save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public static class CheckoutPageFlowManager
    {
        /// <summary>
        /// Each of these properties calls AppContainer.Resolve on every read, so no instance is
        /// cached in this class and each use gets whatever the container returns at that moment.
        /// </summary>
        static BagManager BagMgr => AppContainer.Resolve<BagManager>();
        static BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        static PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        static IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        static INavigationService NavService => AppContainer.Resolve<INavigationService>();
        static ICheckoutNavigationService CheckoutNavService => AppContainer.Resolve<ICheckoutNavigationService>();

        /// <summary>
        /// Billing must be initialized first because the check below reads its PaymentMethods;
        /// native pay is initialized only when that list contains its id.
        /// </summary>
        public static async Task StartCheckoutFlow()
        {
            await BillingMgr.Initialize();

            if (BillingMgr.PaymentMethods.Any(pm => pm.Id == NativePayService.PaymentMethodId))
            {
                await NativePayService.Initialize();
            }

            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// Only a collect point that has an address updates the default shipment, setting both the
        /// collect point and the shipping address before SetShipment; in every case the flow
        /// continues to the shipping method page.
        /// </summary>
        public static async Task ChangePickupLocation()
        {
            CollectPoint collectPoint = await SelectCollectPoint();
            if (collectPoint?.Address != null)
            {
                Shipment shipment = BagMgr.DefaultShipment;
                shipment.ShippingMethod.CollectPoint = collectPoint;
                shipment.ShippingAddress = collectPoint?.Address;
                await BagMgr.SetShipment(shipment);
            }

            await ShippingMethod();
        }

        /// <summary>
        /// The add page is popped before branching; a null method means the user backed out and the
        /// checkout sheet is shown again, otherwise the new method goes through
        /// SelectPaymentMethod.
        /// </summary>
        public static async Task AddPaymentMethod()
        {
            PaymentMethod paymentMethod = await CheckoutNavService.PresentAddPaymentMethodPage();
            await CheckoutNavService.PopCurrentPage();

            if (paymentMethod == null)
            {
                await CancelAddPaymentMethod();
            }
            else
            {
                await SelectPaymentMethod(paymentMethod);
            }
        }

        public static async Task CancelAddPaymentMethod()
        {
            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// Normalizes the shipment returned by the shipping method page. Local pickup without a
        /// collect point forces a collect-point pick; if that yields no address, the method reopens
        /// the page by calling itself and returns, so ContinueShippingMethod runs once, from the
        /// innermost call.
        /// </summary>
        public static async Task ShippingMethod()
        {
            Shipment shipment = await CheckoutNavService.PresentShippingMethodPage();

            if (shipment?.ShippingMethod != null)
            {
                if (shipment.ShippingMethod.IsLocalPickup && shipment.ShippingMethod.CollectPoint == null)
                {
                    CollectPoint collectPoint = await SelectCollectPoint();

                    if (collectPoint?.Address == null)
                    {
                        await ShippingMethod();

                        return;
                    }

                    shipment.ShippingMethod.CollectPoint = collectPoint;
                    shipment.ShippingAddress = collectPoint?.Address;
                }
                else if (!shipment.ShippingMethod.IsLocalPickup)
                {
                    shipment.ShippingMethod.CollectPoint = null;
                }

                // Store pickup is passed to neither manager here; local pickup sends the whole
                // shipment, with its collect point, to ShippingManager, while other methods send
                // only the method to the bag and record analytics with the current bag items.
                if (!shipment.ShippingMethod.IsStorePickup)
                {
                    if (shipment.ShippingMethod.IsLocalPickup)
                    {
                        await ShippingManager.SelectShipment(shipment);
                    }
                    else
                    {
                        await BagMgr.SelectShippingMethod(shipment.ShippingMethod);
                        AnalyticsTracker.TrackAddShippingInfo(shipment.ShippingMethod, BagMgr.MyBag.Items);
                    }
                }
            }

            // Reached even when the page returned no shipment or no method, so dismissing the page
            // still refreshes billing and returns to the sheet.
            await ContinueShippingMethod();
        }

        public static async Task CancelPaymentMethod()
        {
            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// Billing data is reloaded before the sheet is shown again after a shipping choice.
        /// </summary>
        public static async Task ContinueShippingMethod()
        {
            await BillingMgr.Refresh();
            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// The payment is set and shipping refreshed before any billing address work. A billing
        /// address is applied only when its Id is non-empty, and the bag returned by
        /// SetBillingAddress is passed to RefreshBag.
        /// </summary>
        public static async Task ContinuePaymentMethod(PaymentResult payment)
        {
            await BagMgr.SetPayment(payment.Payment);
            await ShippingManager.Refresh(BagMgr.MyBag);

            if (!string.IsNullOrEmpty(payment.BillingAddress?.Id))
            {
                var bag = await SetBillingAddress(payment);
                await BagMgr.RefreshBag(bag);
            }

            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// The finally block guarantees the FINISH message even when an exception occurs.
        /// Exceptions are logged and swallowed, so the caller never sees them and
        /// ContinueAddPayment is skipped. A null payment (user cancelled) leaves the bag's payment
        /// untouched but still continues.
        /// </summary>
        public static async Task SelectPaymentMethod(PaymentMethod paymentMethod)
        {
            MessagingCenter.Send(Application.Current, Messages.PAYMENT_METHOD_SELECTED_START);

            try
            {
                var payment = await RequestPayment(paymentMethod.Id);
                if (payment != null)
                {
                    await BagMgr.SetPayment(payment);
                }

                await ContinueAddPayment();
            }
            catch (Exception ex)
            {
                Logging.LogError("error selecting payment", ex);
            }
            finally
            {
                MessagingCenter.Send(Application.Current, Messages.PAYMENT_METHOD_SELECTED_FINISH);
            }
        }

        /// <summary>
        /// Shows the saved-methods sheet when either the payment manager or the bag already holds
        /// any payment; with none at all it goes straight to adding one.
        /// </summary>
        public static async Task DoPaymentMethod()
        {
            if (PaymentMgr.Payments.Any() || BagMgr.MyBag.Payments.Any())
            {
                await PaymentMethods();
            }
            else
            {
                await AddPaymentMethod();
            }
        }

        /// <summary>
        /// The credit card page is opened prefilled with the given payment, the result is saved
        /// through EditCreditCard, and the payment method sheet is reopened afterwards.
        /// </summary>
        public static async Task EditPaymentMethod(Payment payment)
        {
            await CheckoutNavService.PopCurrentPage();
            await EditCreditCard(await CheckoutNavService.PresentCreditCardPage(payment));
            await PaymentMethods();
        }

        /// <summary>
        /// The summary page returns a bool: true completes the purchase, false returns to the
        /// checkout sheet.
        /// </summary>
        public static async Task Summary()
        {
            await BagMgr.RefreshBillingAddress();

            if (await CheckoutNavService.PresentSummaryPage())
            {
                await CompletePurchase();
            }
            else
            {
                await CancelSummary();
            }
        }

        public static async Task CancelSummary()
        {
            await CheckoutNavService.PresentCheckoutSheet();
        }

        public static async Task ApplyDiscounts()
        {
            await CheckoutNavService.PresentApplyDiscountsPage();
        }

        /// <summary>
        /// The gift card is added to the bag inside RequestGiftCard; its returned payment is not
        /// passed to SetPayment here, unlike AddCreditCard.
        /// </summary>
        public static async Task AddGiftCardDiscount()
        {
            await RequestGiftCard();
            await ApplyDiscounts();
        }

        public static async Task AddCreditCard()
        {
            var payment = await RequestCreditCard();
            if (payment != null)
            {
                await BagMgr.SetPayment(payment);
            }

            await PaymentMethods();
        }

        public static async Task ContinueAddPayment()
        {
            await BagMgr.RefreshBag();
            await CheckoutNavService.PresentCheckoutSheet();
        }

        /// <summary>
        /// The bag is refreshed first so the item check sees current contents; an empty bag pops
        /// the page instead of showing the sheet.
        /// </summary>
        public static async Task CancelCompletePurchase()
        {
            await BagMgr.RefreshBag();

            if (BagMgr.MyBag.Items.Any())
            {
                await CheckoutNavService.PresentCheckoutSheet();
            }
            else
            {
                await CheckoutNavService.PopCurrentPage();
            }
        }

        /// <summary>
        /// A bag holding gift cards and a PayPal payment is rejected with an alert before
        /// PAY_ORDER_START is sent. Exceptions from PlaceOrder go to App.HandleException, and
        /// PAY_ORDER_FINISH is always sent.
        /// </summary>
        public static async Task CompletePurchase()
        {
            if (BagMgr.GiftCards.Any() && BagMgr.MyBag.Payments.Any(p => p.PaymentMethodId.Equals(PaymentMethod.PAYPAL)))
            {
                await AlertService.DisplayAlertAsync("You cannot use PayPal with a gift card. Please choose another payment mentod or remove the gift card.", null);
                await CancelCompletePurchase();

                return;
            }

            MessagingCenter.Send(Application.Current, Messages.PAY_ORDER_START);

            try
            {
                await PlaceOrder();
            }
            catch (Exception seriousException)
            {
                App.HandleException(LocalizationService.GetText("UnableToLoadPageContent"), seriousException);
            }
            finally
            {
                MessagingCenter.Send(Application.Current, Messages.PAY_ORDER_FINISH);
            }
        }

        #region Private Methods

        /// <summary>
        /// The sheet's result is dereferenced directly; only a null Payment inside it counts as a
        /// cancel.
        /// </summary>
        static async Task PaymentMethods()
        {
            PaymentResult result = await CheckoutNavService.PresentPaymentMethodSheet();

            if (result.Payment == null)
            {
                await CancelPaymentMethod();
            }
            else
            {
                await ContinuePaymentMethod(result);
            }
        }

        /// <summary>
        /// Writes happen in this order: billing address, then shipment (only for a native payment
        /// when the bag's IsBopisBag is false), then payment, then the order is placed. An invalid
        /// result, a null order or any order error each ends in CancelCompletePurchase.
        /// </summary>
        static async Task PlaceOrder()
        {
            PaymentRequestResult result = await GetPayment();

            if (result.IsValid)
            {
                await BagMgr.SetBillingAddress(result.Payment.BillingAddress);

                if (result.Payment.Payment.IsNative && !BagMgr.MyBag.IsBopisBag)
                {
                    await BagMgr.SetShipment(result.Shipment);
                }

                await BagMgr.SetPayment(result.Payment.Payment);

                var checkoutOrder = await PlaceOrderManager.PlaceOrder();
                if (checkoutOrder != null)
                {
                    if (checkoutOrder.Errors.Any())
                    {
                        // Only the first error is reported. A message equal to the localized
                        // RiskifiedErrorServer text is replaced by the RiskifiedError text; any
                        // other message is shown as is.
                        var error = checkoutOrder.Errors.FirstOrDefault();
                        Logging.Log($"Error placing order: {error.Message}");

                        if (error.Message == LocalizationService.GetText("RiskifiedErrorServer"))
                        {
                            await AlertService.DisplayAlertAsync(LocalizationService.GetText("RiskifiedError"), null);
                        }
                        else
                        {
                            await AlertService.DisplayAlertAsync(error.Message, null);
                        }

                        await CancelCompletePurchase();
                    }
                    else
                    {
                        await PurchaseConfirmation(checkoutOrder);
                    }
                }
                else
                {
                    await CancelCompletePurchase();
                }
            }
            else
            {
                await CancelCompletePurchase();
            }
        }

        /// <summary>
        /// The current page is popped before and after the confirmation page; a null order from
        /// confirmation goes home, otherwise its details page opens.
        /// </summary>
        static async Task PurchaseConfirmation(CheckoutOrder checkoutOrder)
        {
            await CheckoutNavService.PopCurrentPage();
            var order = await CheckoutNavService.PresentPurchaseConfirmationPage(checkoutOrder);
            await CheckoutNavService.PopCurrentPage();

            if (order == null)
            {
                await NavService.NavigateToHome();
            }
            else
            {
                await CheckoutNavService.PresentOrderDetailsPage(order);
            }
        }

        /// <summary>
        /// Ids other than credit card, gift card and Klarna get a bare payment without any prompt;
        /// for example a PayPal id returns new Payment { PaymentMethodId = that id }.
        /// </summary>
        static async Task<Payment> RequestPayment(string paymentMethodId)
        {
            if (paymentMethodId.Equals(PaymentMethod.CREDIT_CARD))
            {
                return await RequestCreditCard();
            }
            else if (paymentMethodId.Equals(PaymentMethod.GIFT_CARD))
            {
                return await RequestGiftCard();
            }
            else if (paymentMethodId.Equals(PaymentMethod.KLARNA))
            {
                return await RequestKlarna();
            }

            return new Payment { PaymentMethodId = paymentMethodId };
        }

        /// <summary>
        /// When the page returns a payment it is saved by AddCreditCard, which may replace the
        /// result with a retried one. The modal is popped either way, and a null payment is
        /// returned when the user gave none.
        /// </summary>
        static async Task<Payment> RequestCreditCard()
        {
            var result = await CheckoutNavService.PresentCreditCardPage(null);

            if (result.Payment != null)
            {
                result = await AddCreditCard(result);
            }

            await NavService.PopModalAsync(animated: true);

            return result.Payment;
        }

        /// <summary>
        /// On success the CustomerPaymentId assigned by the payment manager is copied onto the
        /// entered payment, the billing address is set and a modal is popped. On failure the error
        /// is shown, the page is reset, its next result is awaited, and the method calls itself
        /// again until a save succeeds or no payment is returned.
        /// </summary>
        static async Task<PaymentResult> AddCreditCard(PaymentResult result)
        {
            var payment = result.Payment;

            try
            {
                var addedPayment = await PaymentMgr.AddPayment(payment);
                payment.CustomerPaymentId = addedPayment.CustomerPaymentId;

                await SetBillingAddress(result);
                await NavService.PopModalAsync(animated: true);

                return result;
            }
            catch (Exception ex)
            {
                Logging.LogError("Error saving payment", ex);
                App.HandleLocalizedException("TheCardDetails", ex);

                result.ResettablePage?.Reset();
                result = await result.ResettablePage.ResultTask;

                if (result.Payment != null)
                {
                    return await AddCreditCard(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Same retry pattern as AddCreditCard, with a null payment meaning nothing is saved. The
        /// payment manager is updated first and the payment it returns is passed on to billing.
        /// </summary>
        static async Task EditCreditCard(PaymentResult result)
        {
            var payment = result.Payment;

            if (payment != null)
            {
                try
                {
                    var editPayment = await PaymentMgr.UpdatePayment(payment);
                    await BillingMgr.UpdatePayment(editPayment);
                }
                catch (Exception ex)
                {
                    Logging.LogError("Error saving payment", ex);
                    App.HandleLocalizedException("TheCardDetails", ex);

                    result.ResettablePage?.Reset();
                    result = await result.ResettablePage.ResultTask;

                    await EditCreditCard(result);
                }
            }
        }

        /// <summary>
        /// A null gift card counts as a cancel and yields null; the modal is popped in both cases.
        /// </summary>
        static async Task<Payment> RequestGiftCard()
        {
            GiftCard giftCard = await CheckoutNavService.PresentGiftCardPage();

            Payment payment = null;
            if (giftCard != null)
            {
                payment = await BagMgr.AddGiftCard(giftCard);
            }

            await NavService.PopModalAsync(animated: true);

            return payment;
        } 

        /// <summary>
        /// The address page returns a pair: Item1 is the billing address and Item2 the address
        /// list. The Klarna payment is only built here; SelectPaymentMethod sets it on the bag
        /// afterwards.
        /// </summary>
        static async Task<Payment> RequestKlarna()
        {
            var addressPage = await CheckoutNavService.PresentBillingAddressPage();

            if (addressPage != null)
            {
                var payment = new Payment { PaymentMethodId = PaymentMethod.KLARNA };

                var bag = await SetBillingAddress(new PaymentResult { Payment = payment, BillingAddress = addressPage.Item1, Addresses = addressPage.Item2 });
                await BagMgr.RefreshBag(bag);

                return payment;
            }
            
            return null;
        }

        /// <summary>
        /// Checks run in a fixed priority: credit card, native, Klarna, gift card. A bag holding
        /// both a gift card and a credit card payment therefore goes to GetCreditCard. When nothing
        /// matches, default is returned.
        /// </summary>
        static async Task<PaymentRequestResult> GetPayment()
        {
            if (BagMgr.MyBag.Payments.Any(p => p.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD)))
            {
                return await GetCreditCard();
            }
            else if (BagMgr.MyBag.Payments.Any(p => p.IsNative))
            {
                return await GetNativePay();
            }
            else if (BagMgr.MyBag.Payments.Any(p => p.PaymentMethodId.Equals(PaymentMethod.KLARNA)))
            {
                return await GetKlarna();
            }
            else if (BagMgr.MyBag.Payments.Any(p => p.PaymentMethodId.Equals(PaymentMethod.GIFT_CARD)))
            {
                return GetGiftCard();
            }

            return default;
        }

        static async Task<PaymentRequestResult> GetCreditCard()
        {
            // First cannot come up empty here because GetPayment enters only when a credit card
            // payment exists; the saved card is then matched by CustomerPaymentId.
            Payment creditCardPayment = BagMgr.MyBag.Payments.First(p => p.PaymentMethodId.Equals(PaymentMethod.CREDIT_CARD));
            Payment payment = PaymentMgr.Payments.FirstOrDefault(p => p.CustomerPaymentId.Equals(creditCardPayment.CustomerPaymentId));

            // An empty security code sends the user to the security code page, and the billing
            // address is set only if that page returned a payment; otherwise the saved card is
            // paired with the bag's billing address.
            if (String.IsNullOrEmpty(payment.PaymentCard.SecurityCode))
            {
                var result = await CheckoutNavService.PresentSecurityCodePage(payment);
                if (result.Payment.Payment != null)
                {
                    await SetBillingAddress(result.Payment);
                }

                return result;
            }
            else
            {
                return new PaymentRequestResult { Payment = new PaymentResult { Payment = payment, BillingAddress = BagMgr.MyBag.BillingAddress } };
            }
        }

        /// <summary>
        /// The current page is popped before the native sheet, and a default shipping method is
        /// selected when the shipment has none.
        /// </summary>
        static async Task<PaymentRequestResult> GetNativePay()
        {
            await CheckoutNavService.PopCurrentPage();

            if (BagMgr.DefaultShipment?.ShippingMethod == null)
            {
                await BagMgr.SelectShippingMethod(ShippingManager.DefaultShippingMethod);
            }

            return await NativePayService.RequestPayment();
        }

        /// <summary>
        /// Uses the bag's first payment, not filtered by id, and the bag's shipping address as the
        /// billing address.
        /// </summary>
        static PaymentRequestResult GetGiftCard() =>
            new PaymentRequestResult
            {
                Payment = new PaymentResult { Payment = BagMgr.MyBag.Payments.FirstOrDefault(), BillingAddress = BagMgr.ShippingAddress }
            };

        /// <summary>
        /// The billing address is refreshed before it is read into the result; if the session fails
        /// to initialize, default is returned and no page is shown.
        /// </summary>
        static async Task<PaymentRequestResult> GetKlarna()
        {
            await BagMgr.RefreshBillingAddress();

            if (await KlarnaPayService.InitializeSession())
            {
                Payment payment = await CheckoutNavService.PresentKlarnaPage();

                var result = new PaymentRequestResult
                {
                    Payment = new PaymentResult
                    {
                        Payment = payment,
                        BillingAddress = BagMgr.MyBag.BillingAddress,
                        Addresses = AddressManager.Addresses
                    }
                };

                await CheckoutNavService.PopCurrentPage();

                return result;
            }

            return default;
        }

        static async Task<CollectPoint> SelectCollectPoint()
        {
            return await CheckoutNavService.PresentCollectPointPage();
        }

        /// <summary>
        /// Addresses are synced from the result first, so the Id check runs against the updated
        /// list. A billing address whose Id is not in it is added before being set on the bag, and
        /// the bag that BagMgr returns is passed back to the caller.
        /// </summary>
        static async Task<Bag> SetBillingAddress(PaymentResult paymentResult)
        {
            await AddressManager.SyncAddresses(paymentResult.Addresses);

            if (!AddressManager.Addresses.Any(a => a.Id == paymentResult.BillingAddress.Id))
            {
                await AddressManager.AddAddress(paymentResult.BillingAddress);
            }

            return await BagMgr.SetBillingAddress(paymentResult.BillingAddress);
        }

        #endregion
    }
}
