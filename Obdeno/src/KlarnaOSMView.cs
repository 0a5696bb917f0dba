/*
 * Carries an Amount and an IsKlarnaEnabled flag as bindable properties, OneWay by default, with
 * defaults of 0 and false. The class draws nothing itself and has no logic beyond these two
 * properties.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class KlarnaOSMView : View
    {
        public KlarnaOSMView()
        {
            
        }
        public decimal Amount
        {
            get => (decimal)GetValue(AmountProperty);
            set => SetValue(AmountProperty, value);
        }

        public bool IsKlarnaEnabled
        {
            get => (bool)GetValue(IsKlarnaEnabledProperty);
            set => SetValue(IsKlarnaEnabledProperty, value);
        }
        /// <summary>
        /// The default is written as a decimal literal (0.0m) so that it matches the property's
        /// decimal type.
        /// </summary>
        public static BindableProperty AmountProperty = BindableProperty.Create(
        nameof(Amount),
        typeof(decimal),
        typeof(KlarnaOSMView),
        defaultValue: 0.0m,
        defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty IsKlarnaEnabledProperty = BindableProperty.Create(
            nameof(IsKlarnaEnabled),
            typeof(bool),
            typeof(KlarnaOSMView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);
    }
}
