using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Add or edit a saved card from the profile (CreditCardPage). ResultTask gets the card with
    /// this view model as the page to reset after a failed save, or a default result (no card)
    /// when the page is popped.
    /// </summary>
    public class CreditCardPageViewModel : PageViewModel, IResettablePage<CreditCardResult>
    {
        /// <summary>
        /// Replaced by Reset, so the same page can answer again after a failed save.
        /// </summary>
        TaskCompletionSource<CreditCardResult> _resultSource = new TaskCompletionSource<CreditCardResult>();
        bool _isContinueEnabled;

        public CreditCardPageViewModel(Payment payment)
        {
            CreditCardViewModel = new CreditCardViewViewModel(payment);
            CreditCardViewModel.UpdateBindings += UpdateBindings;
        }

        protected override string ScreenName => "Credit Card";

        public Task<CreditCardResult> ResultTask => _resultSource.Task;

        public CreditCardViewViewModel CreditCardViewModel { get; private set; }

        public string Title => CreditCardViewModel.IsEditing ? Localized["EditCreditCard"] : Localized["AddCreditCard"];

        public ICommand ContinueCommand => new Command(Continue);

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        /// <summary>
        /// Starts a new round with the card as typed; ResultTask must be read again.
        /// </summary>
        public void Reset()
        {
            _resultSource = new TaskCompletionSource<CreditCardResult>();
            UpdateBindings(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing when Continue already answered this round.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _resultSource.TrySetResult(default(CreditCardResult));
            await base.OnPopped();
        }

        void Continue()
        {
            // Off until the next change or Reset, so one card is not submitted twice.
            IsContinueEnabled = false;
            _resultSource.TrySetResult(new CreditCardResult { Payment = CreditCardViewModel.CreditCard, ResettablePage = this });
        }

        void UpdateBindings(object sender, EventArgs args)
        {
            IsContinueEnabled = CreditCardViewModel.IsCreditCardValid;
        }
    }
}
