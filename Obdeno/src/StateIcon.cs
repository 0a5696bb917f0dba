using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Image whose source follows the state a surrounding StateView hands on to it, like
    /// StateLabel; a state without an image of its own shows the enabled one.
    /// </summary>
    public class StateIcon : Image, IStateView
    {
        public static readonly BindableProperty ImagesProperty =
            BindableProperty.Create(nameof(Images), typeof(IStateImages), typeof(StateIcon),
                propertyChanged: (bindable, oldValue, newValue) => ((StateIcon)bindable).ApplyState());

        private bool _isChecked;
        private bool _isPressed;

        public IStateImages Images
        {
            get => (IStateImages)GetValue(ImagesProperty);
            set => SetValue(ImagesProperty, value);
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
            var images = Images;
            if (images == null)
                return;

            var source = !IsEnabled ? images.DisabledImageSource : _isPressed ? images.PressedImageSource : _isChecked ? images.CheckedImageSource : images.EnabledImageSource;
            Source = source ?? images.EnabledImageSource;
        }
    }
}
