/*
 * Presents one discount as a formatted name-and-amount line with a button that applies or removes
 * it through DiscountManager. The button text is kept in step with the discount's IsApplied flag.
 */
using System;
using System.Threading.Tasks;

namespace Obdeno
{
    public class DiscountViewModel : ViewModelBase
    {
        string _applyButtonText;

        public DiscountViewModel(Discount discount)
        {
            Discount = discount;
            string amount =  MoneyHelper.FormatWithCurrency(discount.Amount);
            Description = discount.Name + " - " + amount;
            ApplyButtonText = Discount.IsApplied ? Localized["Remove"] : Localized["Apply"];
        }

        public Discount Discount { get; private set; }

        public string Description { get; private set; }

        public string ApplyButtonText
        {
            get => _applyButtonText;
            set => SetProperty(ref _applyButtonText, value);
        }

        /// <summary>
        /// Flips IsApplied and the button text only after the manager call returns. If the call
        /// throws, the error is logged and both stay unchanged. A null result prevents the flip
        /// only for coupons; any other discount type still toggles.
        /// </summary>
        public async Task ApplyDiscount()
        {
            try
            {
                if (Discount.IsApplied)
                {
                    await DiscountManager.RemoveDiscount(Discount);
                }
                else
                {
                    // A coupon comes back null when it was not applied (expired or already in the
                    // bag); rewards come back null once applied.
                    if (await DiscountManager.ApplyDiscount(Discount) == null && Discount is DiscountCoupon)
                    {
                        return;
                    }
                }

                Discount.IsApplied = !Discount.IsApplied;
                ApplyButtonText = Discount.IsApplied ? Localized["Remove"] : Localized["Apply"];
            }
            catch (Exception e)
            {
                Logging.LogError("Error applying/removing discount", e);
            }
        }
    }
}
