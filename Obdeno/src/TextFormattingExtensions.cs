/*
 * Declares attached bindable properties for text styling and input behaviour. Each has a static
 * getter that unboxes the stored value to its declared type. Only InputType also has a setter
 * here. Private handlers force a control's text to upper case along one shared path: each passes
 * its control's text-bearing property to OnTextPropertyChanged, which ignores events for other
 * properties and rewrites the value in upper case.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Obdeno
{
    public abstract class TextFormattingExtensions
    {
        /// <summary>
        /// Relative size for superscript text; for example, a base size of 16 scaled by it gives
        /// 12.
        /// </summary>
        public const float SUPERSCRIPT_SIZE_RELATIVE_FACTOR = 0.75f;

        /// <summary>
        /// Defaults to 1.0. Stored values must be floats, because GetKerning unboxes to float.
        /// </summary>
        public static readonly BindableProperty KerningProperty =
            BindableProperty.CreateAttached("Kerning", typeof(float), typeof(TextFormattingExtensions),
                1.0f);

        public static float GetKerning(BindableObject bindable)
        {
            return (float)bindable.GetValue(KerningProperty);
        }

        /// <summary>
        /// Defaults to 0.0 and, unlike Kerning, is stored as a double.
        /// </summary>
        public static readonly BindableProperty LineSpacingProperty =
          BindableProperty.CreateAttached("LineSpacing", typeof(double), typeof(TextFormattingExtensions),
              0.0);

        public static double GetLineSpacing(BindableObject bindable)
        {
            return (double)bindable.GetValue(LineSpacingProperty);
        }

        /// <summary>
        /// Defaults to InputType.NoCaps when nothing is set.
        /// </summary>
        public static readonly BindableProperty InputTypeProperty =
          BindableProperty.CreateAttached("InputType", typeof(InputType), typeof(TextFormattingExtensions),
              InputType.NoCaps);

        public static InputType GetInputType(BindableObject bindable)
        {
            return (InputType)bindable.GetValue(InputTypeProperty);
        }

        public static void SetInputType(BindableObject bindable, InputType inputType)
        {
            bindable.SetValue(InputTypeProperty, inputType);
        }

        public static readonly BindableProperty HasClearButtonProperty =
          BindableProperty.CreateAttached("HasClearButton", typeof(bool), typeof(TextFormattingExtensions),
              false);

        /// <summary>
        /// Defaults to false, as do PlaceholderUpperCase, Strikethrough and Underlined.
        /// </summary>
        public static bool GetHasClearButton(BindableObject bindable)
        {
            return (bool)bindable.GetValue(HasClearButtonProperty);
        }

        /// <summary>
        /// Defaults to null, which GetFontFamily then returns.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
          BindableProperty.CreateAttached("FontFamily", typeof(string), typeof(TextFormattingExtensions),
              null);

        public static string GetFontFamily(BindableObject bindable)
        {
            return (string)bindable.GetValue(FontFamilyProperty);
        }

        /// <summary>
        /// Defaults to new Color(), the struct's parameterless value.
        /// </summary>
        public static readonly BindableProperty PlaceholderColorProperty =
          BindableProperty.CreateAttached("PlaceholderColor", typeof(Color), typeof(TextFormattingExtensions),
              new Color());

        public static Color GetPlaceholderColor(BindableObject bindable)
        {
            return (Color)bindable.GetValue(PlaceholderColorProperty);
        }

        public static readonly BindableProperty MaxLinesProperty =
          BindableProperty.CreateAttached("MaxLines", typeof(int), typeof(TextFormattingExtensions),
              0);

        public static int GetMaxLines(BindableObject bindable)
        {
            return (int)bindable.GetValue(MaxLinesProperty);
        }

        public static readonly BindableProperty PlaceholderUpperCaseProperty =
          BindableProperty.CreateAttached("PlaceholderUpperCase", typeof(bool), typeof(TextFormattingExtensions),
              false);

        public static bool GetPlaceholderUpperCase(BindableObject bindable)
        {
            return (bool)bindable.GetValue(PlaceholderUpperCaseProperty);
        }

        public static readonly BindableProperty StrikethroughProperty =
          BindableProperty.CreateAttached("Strikethrough", typeof(bool), typeof(TextFormattingExtensions),
              false);

        public static bool GetStrikethrough(BindableObject bindable)
        {
            return (bool)bindable.GetValue(StrikethroughProperty);
        }

        public static readonly BindableProperty UnderlinedProperty =
          BindableProperty.CreateAttached("Underlined", typeof(bool), typeof(TextFormattingExtensions),
              false);

        public static bool GetUnderlined(BindableObject bindable)
        {
            return (bool)bindable.GetValue(UnderlinedProperty);
        }

        /// <summary>
        /// The four handlers differ only in the property they watch: Label text, Button text,
        /// Picker title, and Entry text for the handler named after day and month pickers.
        /// </summary>
        private static void OnLabelTextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnTextPropertyChanged((sender as BindableObject), e, Label.TextProperty);
        }

        private static void OnButtonTextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnTextPropertyChanged((sender as BindableObject), e, Button.TextProperty);
        }

        private static void OnPickerTextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnTextPropertyChanged((sender as BindableObject), e, Picker.TitleProperty);
        }

        private static void OnDayAndMonthPickerTextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnTextPropertyChanged((sender as BindableObject), e, Entry.TextProperty);
        }

        /// <summary>
        /// PropertyChanged fires for every property, so the name comparison limits the rewrite to
        /// the watched one.
        /// </summary>
        private static void OnTextPropertyChanged(BindableObject bindable, PropertyChangedEventArgs e, BindableProperty property)
        {
            if (e.PropertyName == property.PropertyName)
            {
                PropertyToUpperCase(bindable, property);
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only text is left alone, and ToUpper uses the current
        /// culture. Writing the result raises PropertyChanged for the same property again, which
        /// reaches this method a second time with text that is already upper case.
        /// </summary>
        private static void PropertyToUpperCase(BindableObject bindable, BindableProperty property)
        {
            var value = ((string)bindable.GetValue(property));

            if (!string.IsNullOrWhiteSpace(value))
            {
                bindable.SetValue(property, value.ToUpper());
            }
        }
    }
}
