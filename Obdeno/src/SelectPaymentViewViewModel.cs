/*
 * Holds a list of payment rows and marks one as selected by customer payment id, raising
 * OnPaymentSelected when the user taps a row. RefreshPayments replaces the rows and carries the
 * previous selection over by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class SelectPaymentViewViewModel : ViewModelBase
    {
        public event EventHandler OnPaymentSelected;
        private ObservableCollection<PaymentMethodItemViewModel> _payments = new ObservableCollection<PaymentMethodItemViewModel>();

        public SelectPaymentViewViewModel()
        {

        }

        public ObservableCollection<PaymentMethodItemViewModel> Payments
        {
            get => _payments;
            set => SetProperty(ref _payments, value);
        }

        /// <summary>
        /// Selecting by id raises no event; a null id matches every row whose customer payment id
        /// is null.
        /// </summary>
        public void SelectPayment(string id)
        {
            foreach (var pm in Payments)
            {
                pm.IsSelected = (pm.Payment.CustomerPaymentId == id);
            }
        }

        public ICommand SelectPaymentCommand => new Command<PaymentMethodItemViewModel>(SelectPayment);
        public void SelectPayment(PaymentMethodItemViewModel payment)
        {
            foreach (var pm in Payments)
            {
                // Rows are compared by customer payment id, so entries that share an id are
                // selected together.
                pm.IsSelected = (pm.Payment.CustomerPaymentId == payment.Payment.CustomerPaymentId);
            }
            OnPaymentSelected?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshPayments(IEnumerable<Payment> payments)
        {
            // Rebuilt rows always use the default of no editing.
            var pams = payments.Select(p => new PaymentMethodItemViewModel(p)).ToList();
            var currentSelected = Payments.FirstOrDefault(p => p.IsSelected);
            Payments.Clear();
            foreach (var payment in pams)
            {
                Payments.Add(payment);
            }
            if (currentSelected != null)
            {
                // Reselecting goes through the tap path, so OnPaymentSelected fires on every
                // refresh that had a selection; an id that is no longer present leaves nothing
                // selected.
                SelectPayment(currentSelected);
            }
        }
    }
}
