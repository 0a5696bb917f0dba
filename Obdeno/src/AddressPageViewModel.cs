/*
 * Hosts an address form and reports its outcome through AddressTask, a task backed by a
 * TaskCompletionSource. Continue completes the task with the form's Address and this view model.
 * Popping the page completes it with a default result whose Address is null. Both use
 * TrySetResult, so whichever comes first wins and the other is ignored. Reset swaps in a fresh
 * source so the page can be awaited again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public struct AddressResult
    {
        public Address Address { get; set; }
        public AddressPageViewModel ViewModel { get; set; }
    }

    public class AddressPageViewModel : PageViewModel
    {
        private TaskCompletionSource<AddressResult> _taskCompletionSource = new TaskCompletionSource<AddressResult>();
        private bool _isContinueEnabled;

        protected override string ScreenName => "Address";

        public AddressPageViewModel(Address address = null)
        {
            AddressViewModel = new AddressViewViewModel(address);
            // Mirrors the form's validity into IsContinueEnabled each time the inner view model
            // rechecks the address.
            AddressViewModel.UpdateBindings += UpdateBindings;

            Title = address != null ? Localized["EditAddress"] : Localized["AddAddress"];
        }

        /// <summary>
        /// Callers must read AddressTask again after this, because a task fetched earlier belongs
        /// to the old source.
        /// </summary>
        public void Reset()
        {
            _taskCompletionSource = new TaskCompletionSource<AddressResult>();
        }

        public Task<AddressResult> AddressTask => _taskCompletionSource.Task;

        public AddressViewViewModel AddressViewModel { get; private set; }

        public ICommand ContinueCommand => new Command(Continue);

        public bool IsContinueEnabled
        {
            get { return _isContinueEnabled; }
            set { SetProperty(ref _isContinueEnabled, value); }
        }

        public string Title { get; private set; }

        protected internal override async Task OnPopped()
        {
            _taskCompletionSource.TrySetResult(default(AddressResult));

            await base.OnPopped();
        }

        protected async override Task Initialize()
        {
            await base.Initialize();

            AddressViewModel.Initialize();
        }

        private void UpdateBindings(object sender, EventArgs args)
        {
            IsContinueEnabled = AddressViewModel.IsAddressValid;
        }

        private void Continue()
        {
            _taskCompletionSource.TrySetResult(new AddressResult { Address = AddressViewModel.Address, ViewModel = this });
        }
    }
}
