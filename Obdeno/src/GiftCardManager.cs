using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Gift cards as bag payments. A card's funds are its payment amount plus its remaining
    /// Balance; the amounts are fitted to the bag total in the order the cards were added.
    /// </summary>
    public static class GiftCardManager
    {
        private static BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private static IOcapiExApi OcapiExApi => AppContainer.Resolve<IOcapiExApi>();

        /// <summary>
        /// Looks the balance up. An unknown card throws the API's exception; a card with nothing
        /// left on it throws GiftCardException.
        /// </summary>
        public static async Task<GiftCard> CreateGiftCard(string number, string pin)
        {
            var balance = await OcapiExApi.GetGiftCardBalance(number, pin);
            if (balance <= decimal.Zero)
            {
                throw new GiftCardException(LocalizationService.GetText("InvalidGiftCard"));
            }

            return new GiftCard
            {
                CardNumber = number,
                PinNumber = pin,
                Balance = balance
            };
        }

        /// <summary>
        /// Fits the gift-card amounts of the app's bag to the total of the given bag, and sends a
        /// changed amount to the server for cards the server bag holds. A null bag is returned as
        /// is.
        /// </summary>
        public static async Task<Bag> UpdateGiftCards(Bag bag)
        {
            if (bag == null)
            {
                return null;
            }

            var remaining = Math.Max(bag.Total, bag.SubTotal);
            foreach (var payment in BagMgr.MyBag.Payments.Where(IsGiftCard).ToList())
            {
                var funds = payment.Amount + payment.GiftCard.Balance;
                var amount = Math.Min(funds, remaining);
                remaining -= amount;
                if (amount == payment.Amount)
                {
                    continue;
                }

                payment.Amount = amount;
                payment.GiftCard.Balance = funds - amount;

                // Cards reach the server only once the bag has a billing address (BagManager.AddGiftCard).
                var serverPayment = bag.BillingAddress == null ? null : bag.Payments.FirstOrDefault(p => IsGiftCard(p) && p.Id != null
                    && p.GiftCard.CardNumber == payment.GiftCard.CardNumber);
                if (serverPayment != null)
                {
                    serverPayment.Amount = amount;
                    serverPayment.GiftCard.Balance = payment.GiftCard.Balance;
                    bag = await OcapiApi.UpdatePayment(serverPayment, bag.BagId);
                }
            }

            return bag;
        }

        /// <summary>
        /// Adds to the server bag the gift cards the app's bag holds but the server bag does not,
        /// which happens when they were applied before the bag had a billing address. A card the
        /// server refuses is logged and left out.
        /// </summary>
        public static async Task<Bag> MergeGiftCards(Bag bag)
        {
            var localGiftCards = BagMgr.MyBag.Payments.Where(IsGiftCard)
                .Where(p => !bag.Payments.Any(sp => IsGiftCard(sp) && sp.GiftCard.CardNumber == p.GiftCard.CardNumber))
                .ToList();
            foreach (var payment in localGiftCards)
            {
                try
                {
                    bag = await OcapiApi.AddPayment(payment, bag.BagId, payment.Amount);
                }
                catch (Exception e)
                {
                    Logging.LogError("Error adding gift card to bag", e);
                }
            }

            return bag;
        }

        private static bool IsGiftCard(Payment payment) => payment.PaymentMethodId == PaymentMethod.GIFT_CARD;
    }
}
