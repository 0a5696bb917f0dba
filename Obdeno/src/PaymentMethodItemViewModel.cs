/*
 * Wraps one Payment for a selectable list row, passing through its image, name and expiry, with a
 * bindable selection flag and an edit permission fixed at construction.
 */
namespace Obdeno
{
    public class PaymentMethodItemViewModel : ViewModelBase
    {
        private bool _isSelected;

        public PaymentMethodItemViewModel(Payment payment, bool canEdit = false)
        {
            Payment = payment;
            CanEdit = canEdit;
        }

        public Payment Payment { get; private set; }
        public string Image => Payment.Image;
        /// <summary>
        /// An empty string still counts as an image here, unlike the check in
        /// PaymentMethodViewModel.
        /// </summary>
        public bool HasImage => Image != null;
        public string Name => Payment.Name;
        public string EditButtonText => Localized["Edit"];
        public bool IsExpired => Payment.IsExpired;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public bool CanEdit { get; private set; }
    }
}
