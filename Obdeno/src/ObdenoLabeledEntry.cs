using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Text field with its label as placeholder and an error line under it: ErrorText shows
    /// while IsValid is false. InputViewStyle styles the entry itself (for example the
    /// LabeledEntryInputViewPassword / LabeledEntryInputViewNoPassword application styles), and
    /// ReturnCommand runs when the keyboard's return key is pressed. TextChanged is raised after
    /// Text has taken the new value.
    /// </summary>
    public class ObdenoLabeledEntry : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a binding on Text carries the user's typing back to its source
        /// without naming a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ObdenoLabeledEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ObdenoLabeledEntry));

        public static readonly BindableProperty InputViewStyleProperty =
            BindableProperty.Create(nameof(InputViewStyle), typeof(Style), typeof(ObdenoLabeledEntry));

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ObdenoLabeledEntry), Keyboard.Default);

        /// <summary>
        /// Defaults to true, so the error line stays hidden until IsValid is set to false.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ObdenoLabeledEntry), true);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(ObdenoLabeledEntry));

        public static readonly BindableProperty ReturnCommandProperty =
            BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(ObdenoLabeledEntry));

        private readonly Entry _entry;

        public ObdenoLabeledEntry()
        {
            _entry = new Entry();
            // The inner Entry binds TwoWay to this control's Text. Typing therefore flows through
            // Text to the outer binding.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            // InputViewStyle styles the inner Entry, not this ContentView.
            _entry.SetBinding(StyleProperty, new Binding(nameof(InputViewStyle), source: this));
            _entry.SetBinding(Entry.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            _entry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(ReturnCommand), source: this));
            // Re-raised with this control as the sender, passing the Entry's old and new text
            // through unchanged.
            _entry.TextChanged += (sender, args) => TextChanged?.Invoke(this, args);

            var errorLabel = new Label { TextColor = Colors.BRAND_RED };
            errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(ErrorText), source: this));
            // Through InverseBoolean, the error label is visible exactly when IsValid is false.
            errorLabel.SetBinding(IsVisibleProperty, new Binding(nameof(IsValid), converter: Converters.InverseBoolean, source: this));

            Content = new StackLayout { Spacing = 0, Children = { _entry, errorLabel } };
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Style InputViewStyle
        {
            get => (Style)GetValue(InputViewStyleProperty);
            set => SetValue(InputViewStyleProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set => SetValue(ReturnCommandProperty, value);
        }

        public void SetFocus() => _entry.Focus();

        /// <summary>
        /// Starts the field afresh after its view model was filled or cleared: the text follows
        /// the binding, so only the focus is dropped.
        /// </summary>
        public void Reset() => _entry.Unfocus();
    }
}
