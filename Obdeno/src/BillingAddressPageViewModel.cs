/*
 * Hosts the billing address editor during checkout and hands its outcome to whatever awaits
 * BillingAddressTask. Continue completes the task with the chosen address and the addresses listed
 * in the selector. Popping or closing the page completes it with null. Because TrySetResult is
 * used, whichever of these happens first sets the result and later calls are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class BillingAddressPageViewModel : CheckoutPageViewModelBase
    {
        #region Members

        private bool _isContinueEnabled;

        /// <summary>
        /// Completed at most once. A null result means the page was left without continuing.
        /// </summary>
        private readonly TaskCompletionSource<Tuple<Address, IEnumerable<Address>>> _taskCompletionSource = new TaskCompletionSource<Tuple<Address, IEnumerable<Address>>>();

        #endregion
        
        #region Properties

        protected override string ScreenName => "Billing Address";

        public BillingAddressPageViewModel()
        {
            BillingAddressViewModel = new BillingAddressViewViewModel();
        }

        protected internal override async Task OnPushed()
        {
            // Subscribes to editor changes while the page is pushed, so IsContinueEnabled tracks
            // CanContinue. OnPopped unsubscribes.
            BillingAddressViewModel.UpdateBindings += AddressChanged;
            IsContinueEnabled = BillingAddressViewModel.CanContinue;
            await base.OnPushed();
        }
        
        protected internal override async Task OnPopped()
        {
            BillingAddressViewModel.UpdateBindings -= AddressChanged;
            _taskCompletionSource.TrySetResult(null);
            await base.OnPopped();
        }

        public Task<Tuple<Address, IEnumerable<Address>>> BillingAddressTask => _taskCompletionSource.Task;


        /// <summary>
        /// Replaces the base modal pop, so closing only completes the task with null.
        /// </summary>
        protected override void Close()
        {
            _taskCompletionSource.TrySetResult(null);
        }

        public BillingAddressViewViewModel BillingAddressViewModel { get; private set; }

        public ICommand ContinueCommand => new Command(Continue);

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }
        
        private async void Continue()
        {
            IsBusy = true;
            
            // When the entry form is hidden, the address comes from the list or the shipping
            // address and is not validated.
            var addressValidation = !BillingAddressViewModel.IsBillingAddressVisible
                ? new AddressVerificationResult { IsValid = true }
                : await AddressManager.IsValid(BillingAddressViewModel.Address, false);
            if (addressValidation.IsValid || addressValidation.UseAnyways)
            {
                _taskCompletionSource.TrySetResult(new Tuple<Address, IEnumerable<Address>>(BillingAddressViewModel.Address, 
                    BillingAddressViewModel.SelectAddressViewModel.Addresses.Select(a => a.Address).ToList()));
            }
            else
            {
                // Busy is cleared only when validation fails, so the user can edit the address and
                // retry.
                IsBusy = false;
            }
        }

        private void AddressChanged(object sender, System.EventArgs args)
        {
            IsContinueEnabled = BillingAddressViewModel.CanContinue;
        }

        #endregion
    }
}
