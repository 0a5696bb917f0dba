/*
 * Hosts the promo-code entry and keeps the view model's apply flag in step with what is typed. The
 * entry's TextChanged handler is attached while the page is shown and detached once the page has
 * disappeared.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Apply discounts page UI.
	/// </summary>
    public class ApplyDiscountsPage : BaseContentPage<ApplyDiscountsPageViewModel>
	{
        private readonly ObdenoLabeledEntry _promoCodeEntry;

		/// <summary>
		/// Initializes a new instance of the class decribing the apply discounts page UI.
		/// </summary>
        public ApplyDiscountsPage()
		{
			ViewModel = new ApplyDiscountsPageViewModel();
            _promoCodeEntry = FindByName("promoCodeEntry") as ObdenoLabeledEntry;
		}

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            _promoCodeEntry.TextChanged += PromoCodeEntryTextChanged;
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            _promoCodeEntry.TextChanged -= PromoCodeEntryTextChanged;
        }

        private void PromoCodeEntryTextChanged(object sender, EventArgs args)
        {
            // Whitespace-only input counts as empty, so "  " leaves applying disabled while " A1 "
            // enables it.
            ViewModel.IsApplyPromoCodeEnabled = !string.IsNullOrEmpty(_promoCodeEntry.Text.Trim());
        }
	}
}
