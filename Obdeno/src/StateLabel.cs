using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Label whose text colour follows the state a surrounding StateView hands on to it: the
    /// Pressed colour while pressed, else Checked when checked, else Enabled (Disabled when not
    /// enabled).
    /// </summary>
    public class StateLabel : Label, IStateView
    {
        public static readonly BindableProperty TextColorsProperty =
            BindableProperty.Create(nameof(TextColors), typeof(StateColors), typeof(StateLabel),
                propertyChanged: (bindable, oldValue, newValue) => ((StateLabel)bindable).ApplyState());

        private bool _isChecked;
        private bool _isPressed;

        public StateColors TextColors
        {
            get => (StateColors)GetValue(TextColorsProperty);
            set => SetValue(TextColorsProperty, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                ApplyState();
            }
        }

        public void SetState(bool pressed)
        {
            _isPressed = pressed;
            ApplyState();
        }

        private void ApplyState()
        {
            var colors = TextColors;
            if (colors == null)
                return;

            TextColor = !IsEnabled ? colors.Disabled : _isPressed ? colors.Pressed : _isChecked ? colors.Checked : colors.Enabled;
        }
    }
}
