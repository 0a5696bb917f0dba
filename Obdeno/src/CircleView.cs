/*
 * A BoxView that draws a circle: each change of Diameter sets the width, the height and a corner
 * radius of half the diameter.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Filled circle Diameter across (the image gallery's page dots); BorderWidth is the width of
    /// its outline.
    /// </summary>
    public class CircleView : BoxView
    {
        public static readonly BindableProperty DiameterProperty =
            BindableProperty.Create(nameof(Diameter), typeof(double), typeof(CircleView), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleView)bindable).ApplyDiameter());

        /// <summary>
        /// Only stored. Nothing in this class reacts when BorderWidth changes.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CircleView), 0d);

        public double Diameter
        {
            get => (double)GetValue(DiameterProperty);
            set => SetValue(DiameterProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        private void ApplyDiameter()
        {
            WidthRequest = Diameter;
            HeightRequest = Diameter;
            // Half the size rounds the corners into a circle. For example, a Diameter of 10 gives
            // a 10 by 10 box with a corner radius of 5.
            CornerRadius = Diameter / 2;
        }
    }
}
