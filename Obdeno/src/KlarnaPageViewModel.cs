/*
 * Drives the Klarna checkout page. The page shows busy until the Klarna service broadcasts that it
 * loaded, and closes when a failure is broadcast. Continue authorizes through KlarnaPayService.
 * KlarnaTask completes with the Klarna payment when authorization succeeds and with null
 * otherwise, including when the page is popped. Broadcast subscriptions are made in OnPushed and
 * removed in OnPopped.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class KlarnaPageViewModel : CheckoutPageViewModelBase
    {
        private bool _isContinueEnabled;
        /// <summary>
        /// Completed at most once; later TrySetResult calls are ignored, so whichever of Continue
        /// or OnPopped finishes first decides the result.
        /// </summary>
        private TaskCompletionSource<Payment> _taskCompletionSource = new TaskCompletionSource<Payment>();

        public Task<Payment> KlarnaTask => _taskCompletionSource.Task;

        protected override string ScreenName => "Klarna";

        public ICommand ContinueCommand => new Command(Continue);

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        protected internal override async Task OnPushed()
        {
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, KlarnaPayService.KLARNA_FAILED, KlarnaFailed);
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, KlarnaPayService.KLARNA_LOADED, KlarnaLoaded);
            // Busy stays on until the KLARNA_LOADED broadcast arrives.
            IsBusy = true;
            await base.OnPushed();
        }

        protected internal override async Task OnPopped()
        {
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, KlarnaPayService.KLARNA_FAILED);
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, KlarnaPayService.KLARNA_LOADED);
            _taskCompletionSource.TrySetResult(null);
            await base.OnPopped();
        }

        void KlarnaFailed(Xamarin.Forms.Application sender)
        {
            Close();
        }

        void KlarnaLoaded(Xamarin.Forms.Application sender)
        {
            IsBusy = false;
        }

        private async void Continue()
        {
            try
            {
                var result = await KlarnaPayService.Authorize();
                // A false authorization result completes the task with null rather than with a
                // payment.
                _taskCompletionSource.TrySetResult(result ? KlarnaPayService.KlarnaPayment : null);
            }
            catch (Exception e)
            {
                // An exception is only logged; the task is not completed in this method.
                Logging.LogError("Error authorizing Klarrna payment", e);
            }
            finally
            {
                Close();
            }
        }
    }
}
