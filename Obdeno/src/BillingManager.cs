using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Payment methods the server offers for the current bag, narrowed to the methods and card
    /// types configured for the region, and the rules for using them.
    /// </summary>
    public class BillingManager
    {
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();
        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        private List<PaymentMethod> _paymentMethods = new List<PaymentMethod>();
        /// <summary>
        /// The bag the methods were loaded for.
        /// </summary>
        private string _bagId;

        public IEnumerable<PaymentMethod> PaymentMethods => _paymentMethods;

        /// <summary>
        /// Loads the methods once per bag.
        /// </summary>
        public async Task Initialize()
        {
            if (_bagId != BagMgr.MyBag.BagId)
            {
                await Refresh();
            }
        }

        /// <summary>
        /// Loads the methods again; on failure the previous ones stay.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                var bagId = BagMgr.MyBag.BagId;
                var offered = await OcapiApi.GetPaymentMethods(bagId);
                var allowed = GetAllowedPaymentMethods().ToList();
                var cardTypes = GetAllowedCardTypes();

                _paymentMethods = offered.Where(pm => allowed.Contains(pm.Id)).ToList();
                foreach (var creditCardMethod in _paymentMethods.OfType<CreditCardPaymentMethod>())
                {
                    if (cardTypes != null)
                    {
                        creditCardMethod.Cards = creditCardMethod.Cards.Where(c => cardTypes.Contains(c.CardType)).ToList();
                    }
                }

                _bagId = bagId;
            }
            catch (Exception e)
            {
                Logging.LogError("Error loading payment methods", e);
            }
        }

        /// <summary>
        /// Gift cards are always valid. Other methods must be offered; Klarna only within the
        /// configured amount and item limits, a device wallet only when the device can pay with it.
        /// </summary>
        public bool IsValid(string paymentMethodId, Bag bag)
        {
            if (paymentMethodId == PaymentMethod.GIFT_CARD)
            {
                return true;
            }

            if (!_paymentMethods.Any(pm => pm.Id == paymentMethodId))
            {
                return false;
            }

            if (paymentMethodId == PaymentMethod.KLARNA)
            {
                var limits = ConfigProvider.GetKlarnaLimits();
                return bag.Total <= limits.Amount && bag.Items.Sum(i => i.Quantity) <= limits.ItemCount;
            }

            if (paymentMethodId == PaymentMethod.APPLE_PAY || paymentMethodId == PaymentMethod.GOOGLE_PAY)
            {
                return NativePayService.CanPay && NativePayService.PaymentMethodId == paymentMethodId;
            }

            return true;
        }

        /// <summary>
        /// After a saved card was edited (which gives it a new id), a bag still paying with the
        /// card's old id pays with the edited card.
        /// </summary>
        public async Task UpdatePayment(Payment payment)
        {
            var bagPayment = BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId == payment.PaymentMethodId);
            if (bagPayment != null && !PaymentMgr.Payments.Any(p => p.CustomerPaymentId == bagPayment.CustomerPaymentId))
            {
                await BagMgr.SetPayment(payment);
            }
        }

        /// <summary>
        /// Takes the payment off the bag, and off the server bag when it is there.
        /// </summary>
        public async Task DeletePayment(Payment payment)
        {
            var bagPayment = BagMgr.MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId == payment.PaymentMethodId
                && p.CustomerPaymentId == payment.CustomerPaymentId);
            if (bagPayment?.Id != null)
            {
                await OcapiApi.DeletePayment(bagPayment, BagMgr.MyBag.BagId);
            }

            await BagMgr.RemovePayment(payment);
        }

        /// <summary>
        /// From the card type's specification; 3 when the type is not known.
        /// </summary>
        public int GetSecurityCodeLength(CreditCard card)
        {
            return CardSpecs.FirstOrDefault(c => c.CardType == card.CardType)?.SecurityCodeLength ?? 3;
        }

        /// <summary>
        /// Digits only, as many as the card type needs. Saved cards carry a masked number, so when
        /// the number matches no card type any configured length is accepted.
        /// </summary>
        public bool IsCCVValid(string cardNumber, string ccv)
        {
            if (string.IsNullOrEmpty(ccv) || !ccv.All(char.IsDigit))
            {
                return false;
            }

            var spec = CardSpecs.FirstOrDefault(c => c.NumberPrefixes.Any(p => p.ConformsTo(cardNumber)));
            return spec != null
                ? ccv.Length == spec.SecurityCodeLength
                : CardSpecs.Any(c => c.SecurityCodeLength == ccv.Length);
        }

        private IEnumerable<CreditCardSpec> CardSpecs =>
            _paymentMethods.OfType<CreditCardPaymentMethod>().FirstOrDefault()?.Cards ?? Enumerable.Empty<CreditCardSpec>();

        /// <summary>
        /// Methods of the current region; staging-only methods count only on staging.
        /// </summary>
        private IEnumerable<string> GetAllowedPaymentMethods()
        {
            var region = RegionMgr.GetRegionCode();
            var isStaging = PrefsService.GetStaging();
            return ConfigProvider.GetPaymentMethods()
                .Where(m => string.Equals(m.Region, region, StringComparison.InvariantCultureIgnoreCase) && (!m.IsStaging || isStaging))
                .Select(m => m.Value);
        }

        /// <summary>
        /// The card types configured for the region, the entry for the current stage first; null
        /// when the region has none, and then every card type the server offers is kept.
        /// </summary>
        private List<string> GetAllowedCardTypes()
        {
            var region = RegionMgr.GetRegionCode();
            var isStaging = PrefsService.GetStaging();
            return ConfigProvider.GetCreditCardTypes()
                .Where(c => string.Equals(c.Region, region, StringComparison.InvariantCultureIgnoreCase))
                .OrderByDescending(c => c.IsStaging == isStaging)
                .FirstOrDefault()?.CardTypes?.ToList();
        }
    }
}
