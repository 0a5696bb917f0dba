/*
 * Collects a gift card number and PIN, checks their lengths, and creates the card through
 * GiftCardManager, returning it via GiftCardTask. ValidateGiftCard controls whether Continue is
 * enabled, while ValidateNumber and ValidatePin set per-field error flags when the user finishes a
 * field. The task completes with the created card, or with null from Close or a pop. Creation
 * errors keep the page open and show an alert.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class GiftCardPageViewModel : CheckoutPageViewModelBase
    {
        readonly TaskCompletionSource<GiftCard> _taskCompletionSource = new TaskCompletionSource<GiftCard>();
        bool _isContinueEnabled;
        string _number;
        string _pin;
        /// <summary>
        /// Both flags start valid so that no error text shows before the user has edited a field.
        /// </summary>
        bool _isNumberValid = true;
        private bool _isPinValid = true;

        IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        public ICommand OnNumberDoneCommand => new Command(ValidateNumber);

        public ICommand OnPinDoneCommand => new Command(ValidatePin);

        public ICommand ContinueCommand => new Command(Continue);

        public string NumberRequiredText => Localized["Number"] + " " + Localized["Required"];

        public string NumberInvalidText => Localized["Number"] + " " + Localized["Invalid"];

        public string PinRequiredText => Localized["Pin"] + " " + Localized["Required"];

        public string PinInvalidText => Localized["Pin"] + " " + Localized["Invalid"];

        public Task<GiftCard> GiftCardTask => _taskCompletionSource.Task;

        protected override string ScreenName => "Gift Card";

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        public string Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        public string Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        public bool IsNumberValid
        {
            get => _isNumberValid;
            set => SetProperty(ref _isNumberValid, value);
        }

        public bool IsPinValid
        {
            get => _isPinValid;
            set => SetProperty(ref _isPinValid, value);
        }

        /// <summary>
        /// Continue needs a 19-character number and an 8-character PIN. The number length counts
        /// any spaces, which Continue strips before the request.
        /// </summary>
        public void ValidateGiftCard()
        {
            IsContinueEnabled = !string.IsNullOrEmpty(Number) && Number.Length == 19 &&
                                !string.IsNullOrEmpty(Pin) && Pin.Length == 8;
        }

        protected override void Close()
        {
            _taskCompletionSource.TrySetResult(null);
        }

        protected internal override async Task OnPopped()
        {
            _taskCompletionSource.TrySetResult(null);
            await base.OnPopped();
        }

        /// <summary>
        /// An empty number counts as valid here, so the invalid message appears only for
        /// wrong-length input.
        /// </summary>
        void ValidateNumber()
        {
            IsNumberValid = string.IsNullOrEmpty(Number) || Number.Length == 19;
        }

        void ValidatePin()
        {
            IsPinValid = string.IsNullOrEmpty(Pin) || Pin.Length == 8;
        }

        /// <summary>
        /// A gift-card error shows its own message, an API error shows a generic invalid-card
        /// alert, and any other exception is only logged. Each path clears IsBusy so the user can
        /// retry, and none of them completes the task.
        /// </summary>
        async void Continue()
        {
            IsBusy = true;
            try
            {
                GiftCard giftcard = await GiftCardManager.CreateGiftCard(Number.Replace(" ", string.Empty), Pin);
                _taskCompletionSource.TrySetResult(giftcard);
            }
            catch (GiftCardException ex)
            {
                await AlertService.DisplayAlertAsync(ex.Message, null);
                IsBusy = false;
            }
            catch (ApiException)
            {
                await AlertService.DisplayAlertAsync(Localized["PleaseEnterAValidiftCard"], Localized["InvalidGiftCard"]);
                IsBusy = false;
            }
            catch (System.Exception e)
            {
                Logging.LogError("Unexpected Error Adding Gift Card: ", e);
                IsBusy = false;
            }
        }
    }
}
