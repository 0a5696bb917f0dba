/*
 * Wraps a discount for the summary list, storing its amount negated so it shows as a deduction;
 * for example, 10 becomes -10.
 */
namespace Obdeno
{
    public class DiscountItemViewModel : ViewModelBase
    {
        public DiscountItemViewModel(Discount discount)
        {
            Description = discount.Description;
            Amount = -discount.Amount;
            Discount = discount;
        }

        public Discount Discount { get; private set; }

        public string Description { get; set; }

        public decimal Amount { get; private set; }
    }
}
