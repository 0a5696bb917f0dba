/*
 * Shows an image that fills the layout, with a centred activity indicator drawn on top while the
 * image loads. Source and Aspect are bindable on this control and forwarded to the inner Image
 * through callbacks; Source is also forwarded through a binding. The spinner's IsRunning follows
 * the inner Image's IsLoading, and ShouldDisplaySpinner shows or hides it.
 */
using Xamarin.Forms;
namespace Obdeno
{
    public class ObdenoStatusImage : AbsoluteLayout
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                propertyName: nameof(Source),
                returnType: typeof(ImageSource),
                declaringType: typeof(ObdenoStatusImage),
                defaultValue: default(ImageSource),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSourceChanged
            );

        public static readonly BindableProperty ShouldDisplaySpinnerProperty =
            BindableProperty.Create(
                propertyName: nameof(ShouldDisplaySpinner),
                returnType: typeof(bool),
                declaringType: typeof(ObdenoStatusImage),
                defaultValue: true,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnShouldDisplaySpinnerChanged
            );

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool ShouldDisplaySpinner
        {
            get { return (bool)GetValue(ShouldDisplaySpinnerProperty); }
            set { SetValue(ShouldDisplaySpinnerProperty, value); }
        }

        /// <summary>
        /// Defaults to AspectFill, the same value the constructor gives the inner Image.
        /// OnAspectChanged does not fire for a default value, so the two start out in agreement.
        /// </summary>
        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(
                propertyName: nameof(Aspect),
                returnType: typeof(Aspect),
                declaringType: typeof(ObdenoStatusImage),
                defaultValue: Aspect.AspectFill,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnAspectChanged
            );

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        private readonly Image _image;

        private readonly ActivityIndicator _activityIndicator;

        public ObdenoStatusImage()
        {
            // At construction Source still holds its default, so this only seeds the inner Image.
            // Later changes arrive through the binding and through OnSourceChanged.
            _image =  new Image()
            {
                Source = Source,
                Aspect = Aspect.AspectFill
            };
            // With this control as the binding context, the inner Image's Source follows this
            // control's Source property.
            _image.SetBinding(Image.SourceProperty, SourceProperty.PropertyName);
            _image.BindingContext = this;

            // Proportional bounds of 0,0,1,1 with the All flag make the image cover the whole
            // layout whatever its size.
            Children.Add(_image, new Rectangle(0f, 0f, 1f, 1f), AbsoluteLayoutFlags.All);

            // The requested size of 64 on each axis passes through VisualDesign's scaling helpers.
            // IsRunning starts true until the IsLoading binding below supplies a value.
            _activityIndicator = new ActivityIndicator
            {
                HeightRequest = VisualDesign.ScaleHeight(64),
                WidthRequest = VisualDesign.ScaleWidth(64),
                Color = Color.DarkGray,
                IsRunning = true
            };
            // The indicator is added after the image, so it is drawn on top. A proportional
            // position of 0.5,0.5 with AutoSize centres it at its natural size.
            Children.Add(
                _activityIndicator,
                new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                AbsoluteLayoutFlags.PositionProportional);

            // With the inner Image as the context, the spinner runs only while that image reports
            // it is loading and stops once loading ends.
            _activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            _activityIndicator.BindingContext = _image;
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdenoStatusImage obdenoStatusImage)
            {
                obdenoStatusImage._image.Source = (ImageSource)newValue;
            }
        }

        /// <summary>
        /// Only visibility changes here. IsRunning stays bound to IsLoading, so a hidden spinner
        /// may still be running.
        /// </summary>
        private static void OnShouldDisplaySpinnerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdenoStatusImage obdenoStatusImage)
            {
                obdenoStatusImage._activityIndicator.IsVisible = (bool)newValue;
            }
        }

        private static void OnAspectChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ObdenoStatusImage obdenoStatusImage)
            {
                obdenoStatusImage._image.Aspect = (Aspect)newValue;
            }
        }
    }
}
