/*
 * A labeled picker control built on AbsoluteLayout that exposes bindable placeholder text, text,
 * item list and selected item, and passes its item display binding straight through to an inner
 * picker. The constructor wires the inner picker and a text label to handlers. Any change of the
 * picker's selected index slides the placeholder label to the top and shrinks it, each selection
 * change is re-raised as this control's own event, and each text label change is logged.
 */
using System;
using System.ComponentModel;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObdenoLabeledPicker : AbsoluteLayout
    {
        #region bindable properties

        /// <summary>
        /// Both string properties default to an empty string and bind two-way by default.
        /// </summary>
        public static BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(ObdenoLabeledPicker), string.Empty, BindingMode.TwoWay);
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ObdenoLabeledPicker), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// Items defaults to null and binds one-way, while SelectedItem binds two-way by default.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IList), typeof(ObdenoLabeledPicker), default(IList), BindingMode.OneWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ObdenoLabeledPicker), default(object), BindingMode.TwoWay);

        #endregion

        #region constructor

        public ObdenoLabeledPicker()
        {
            // InitializeComponent creates the named elements picker, placeholderLabel and
            // textLabel, so it must run before the handlers are attached.
            InitializeComponent();

            picker.PropertyChanged += OnPickerPropertyChanged;
            picker.SelectedIndexChanged += OnSelectedIndexChanged;
            textLabel.PropertyChanged += OnTextLabelPropertyChanged;
        }

        #endregion

        #region properties

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IList Items
        {
            get { return (IList)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public BindingBase ItemDisplayBinding
        {
            // Returns null if the inner picker has not been created yet.
            get { return picker?.ItemDisplayBinding; }
            set { picker.ItemDisplayBinding = value; }
        }

        public event EventHandler<EventArgs> SelectedIndexChanged;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion

        #region events

        private async void OnPickerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
            {
                // Bounds is a struct copy, so editing it moves nothing until LayoutTo applies it.
                var bounds = placeholderLabel.Bounds;

                bounds.Y = 0;
                // Scaling to .66 about the centre trims .34 of the width, half from each side; for
                // a width of 100 the 17-unit shift keeps the visible left edge at the scaled 31.
                bounds.X = VisualDesign.ScaleWidth(31d) - (bounds.Width * .34 / 2);

                // The awaits run the 250 ms move before the 250 ms shrink, and the whole animation
                // plays again on every index change.
                await placeholderLabel.LayoutTo(bounds, 250);
                await placeholderLabel.ScaleTo(.66, 250);
            }           
        }

        private void OnSelectedIndexChanged(object sender, EventArgs args) 
        {
            // Passes the inner picker, not this control, as the sender.
            SelectedIndexChanged?.Invoke(sender, args);
        }

        private void OnTextLabelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                Logging.Log(textLabel.Text);
            }
        }

        #endregion
    }
}
