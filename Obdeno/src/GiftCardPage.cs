/*
 * Gathers a gift card number and PIN, and exposes the view model's GiftCardTask as the page's
 * result. While the page is shown, edits to either entry re-run the view model's gift card
 * validation. The number entry gets focus once the page has been pushed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Gift card page UI.
	/// </summary>
	public class GiftCardPage : BaseContentPage<GiftCardPageViewModel>
	{
        private readonly ObdenoLabeledEntry _giftCardNumberEntry;
        private readonly ObdenoLabeledEntry _giftCardPinEntry;

		/// <summary>
		/// Initializes a new instance of the class decribing the gift card page UI.
		/// </summary>
        public GiftCardPage()
        {
            ViewModel = new GiftCardPageViewModel();

            _giftCardNumberEntry = FindByName("giftCardNumberEntry") as ObdenoLabeledEntry;
            _giftCardPinEntry = FindByName("giftCardPinEntry") as ObdenoLabeledEntry;
        }

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<GiftCard> GiftCardTask
        {
            get
            {
                return ViewModel.GiftCardTask;
            }
        }

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            // Focus is set in OnPushed because the navigation page runs it after the slide-in
            // animation and OnAppeared have finished, and after the HideKeyboard call that starts
            // a push.
            _giftCardNumberEntry.SetFocus();
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            // Both entries share one handler, so ValidateGiftCard runs again whichever field
            // changed.
            _giftCardNumberEntry.TextChanged += OnTextChanged;
            _giftCardPinEntry.TextChanged += OnTextChanged;
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            _giftCardNumberEntry.TextChanged -= OnTextChanged;
            _giftCardPinEntry.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args) => ViewModel.ValidateGiftCard();
	}
}
