/*
 * Three bindable properties drive the view through their change callbacks: Size resizes it and
 * rounds its frame, FontSize goes straight to the label, and Value sets the text and visibility.
 * Blink has no callback. A Frame holds the single label. The constructor calls ApplyValue once
 * because the default Value of 0 raises no change callback, so the badge starts hidden until a
 * positive value arrives.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Round count marker (the bag count on its tab): shows Value when it is above zero, in a
    /// red circle Size across.
    /// </summary>
    public class BadgeView : ContentView
    {
        /// <summary>
        /// ApplySize is not run in the constructor, so until Size is first set to a non-default
        /// value the width, height requests and corner radius keep their defaults.
        /// </summary>
        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(BadgeView), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).ApplySize());

        /// <summary>
        /// Writes the new value directly to the label; nothing else depends on it.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeView), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable)._label.FontSize = (double)newValue);

        /// <summary>
        /// Any int is accepted. Zero and negatives hide the badge: Value 3 shows "3", while 0 or -1
        /// hide it.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(int), typeof(BadgeView), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable).ApplyValue());

        /// <summary>
        /// No change callback, so setting it changes nothing on screen.
        /// </summary>
        public static readonly BindableProperty BlinkProperty =
            BindableProperty.Create(nameof(Blink), typeof(bool), typeof(BadgeView), false);

        private readonly Label _label;

        public BadgeView()
        {
            _label = new Label
            {
                TextColor = Colors.BRAND_WHITE,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Content = new Frame
            {
                Padding = 0,
                HasShadow = false,
                BackgroundColor = Colors.BRAND_RED,
                Content = _label
            };
            // Needed because a property at its default value raises no change callback; this hides
            // the badge at start.
            ApplyValue();
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Bound from TabViewModel.BadgeBlink; kept for the binding, the badge does not animate.
        /// </summary>
        public bool Blink
        {
            get => (bool)GetValue(BlinkProperty);
            set => SetValue(BlinkProperty, value);
        }

        private void ApplySize()
        {
            // A corner radius of half the size makes the square frame a circle: Size 20 gives a 20
            // by 20 view with radius 10.
            WidthRequest = Size;
            HeightRequest = Size;
            ((Frame)Content).CornerRadius = (float)(Size / 2);
        }

        private void ApplyValue()
        {
            // No upper limit is applied, so a count of 120 is shown in full, in whatever size the
            // label allows.
            _label.Text = Value.ToString();
            IsVisible = Value > 0;
        }
    }
}
