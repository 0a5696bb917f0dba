using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// The signed-in customer's saved cards, reloaded from the server after every change.
    /// </summary>
    public class PaymentManager
    {
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        private List<Payment> _payments = new List<Payment>();

        /// <summary>
        /// Never null; empty while nobody is signed in.
        /// </summary>
        public IEnumerable<Payment> Payments => _payments;

        /// <summary>
        /// Server errors reach the caller; the app start reads them to spot legacy accounts.
        /// </summary>
        public async Task Initialize()
        {
            if (await UserMgr.IsLoggedIn())
            {
                await Refresh();
            }
            else
            {
                _payments = new List<Payment>();
            }
        }

        /// <summary>
        /// Returns the saved card as the server keeps it, with its CustomerPaymentId.
        /// </summary>
        public async Task<Payment> AddPayment(Payment payment)
        {
            var addedPayment = await OcapiApi.AddPaymentMethod(payment);
            await Refresh();
            // The server keeps no security code, so the saved card keeps the one typed with it.
            _payments.First(p => p.CustomerPaymentId == addedPayment.CustomerPaymentId).PaymentCard.SecurityCode = payment.PaymentCard.SecurityCode;
            return addedPayment;
        }

        /// <summary>
        /// Saved cards cannot be changed on the server, so the edited card is added and then the old
        /// one deleted. The passed payment takes the new CustomerPaymentId and is returned.
        /// </summary>
        public async Task<Payment> UpdatePayment(Payment payment)
        {
            var addedPayment = await OcapiApi.AddPaymentMethod(payment);
            await OcapiApi.DeletePaymentMethod(new Payment { CustomerPaymentId = payment.CustomerPaymentId });
            payment.CustomerPaymentId = addedPayment.CustomerPaymentId;
            await Refresh();
            return payment;
        }

        public async Task DeletePayment(Payment payment)
        {
            await OcapiApi.DeletePaymentMethod(payment);
            await Refresh();
        }

        private async Task Refresh()
        {
            _payments = (await OcapiApi.GetPaymentMethods()).ToList();
        }
    }
}
