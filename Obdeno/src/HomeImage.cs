/*
 * Extends CachedImage with two bindable values: IsHighlighted, default false, and BaseOpacity,
 * default 1.0. Both bind two-way by default. Neither registers a property-changed callback, so
 * this class only stores the values. Code elsewhere must read them or bind to them for them to
 * have any visible effect.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class HomeImage : CachedImage
    {

        public static readonly BindableProperty IsHighlightedProperty =
            BindableProperty.Create(
                propertyName: nameof(IsHighlighted),
                returnType: typeof(bool),
                declaringType: typeof(HomeImage),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay
            );

        public static readonly BindableProperty BaseOpacityProperty =
            BindableProperty.Create(
                propertyName: nameof(BaseOpacity),
                returnType: typeof(double),
                declaringType: typeof(HomeImage),
                defaultValue: 1.0,
                defaultBindingMode: BindingMode.TwoWay
            );

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        public double BaseOpacity
        {
            get { return (double)GetValue(BaseOpacityProperty); }
            set { SetValue(BaseOpacityProperty, value); }
        }

        public HomeImage()
        {
        }
    }
}
