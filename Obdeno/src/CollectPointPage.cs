/*
 * Collects a first name, a last name and a phone number beside an address picker, and exposes the
 * view model's CollectPointTask as the page's result. The picker is bound to a child view model,
 * and each entry re-runs the continue check on every edit while the page is shown.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Collect point page UI.
	/// </summary>
	public class CollectPointPage : BaseContentPage<CollectPointPageViewModel>
	{
        private readonly ObdenoLabeledEntry _firstNameEntry;
        private readonly ObdenoLabeledEntry _lastNameEntry;
        private readonly ObdenoLabeledEntry _phoneEntry;

		/// <summary>
		/// Initializes a new instance of the class decribing the collect point page UI.
		/// </summary>
        public CollectPointPage()
        {
			ViewModel = new CollectPointPageViewModel();
            var selectAddressView = FindByName("selectAddressView") as SelectAddressView;
            // The picker binds to the nested SelectAddressViewModel rather than inheriting the
            // page's own binding context.
            selectAddressView.BindingContext = ViewModel.SelectAddressViewModel;
            _firstNameEntry = this.FindByName<ObdenoLabeledEntry>("_firstNameEntry");
            _lastNameEntry = this.FindByName<ObdenoLabeledEntry>("_lastNameEntry");
            _phoneEntry = this.FindByName<ObdenoLabeledEntry>("_phoneEntry");
        }

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<CollectPoint> CollectPointTask
        {
            get
            {
                return ViewModel.CollectPointTask;
            }
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            // Handlers are attached here and detached in OnDisappeared, so coming back to the page
            // after a pop attaches them once instead of stacking duplicates that would run the
            // check several times per keystroke.
            _firstNameEntry.TextChanged += OnTextChanged;
            _lastNameEntry.TextChanged += OnTextChanged;
            _phoneEntry.TextChanged += OnTextChanged;
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            _firstNameEntry.TextChanged -= OnTextChanged;
            _lastNameEntry.TextChanged -= OnTextChanged;
            _phoneEntry.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args) => ViewModel.CheckIsContinueEnabled();
	}
}
