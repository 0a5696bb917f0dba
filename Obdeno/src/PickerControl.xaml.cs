/*
 * Provides an abstract picker view whose command opens an action sheet page supplied by a subclass
 * through GetActionSheetPage and shown by the container-resolved action sheet service. A bindable
 * Template is inflated on the main thread into ValueView, with the control itself as its binding
 * context. Alignment decides which side the label and the value expand toward. Failures while
 * building or showing the sheet are reported through App's localized exception handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class PickerControl : StateView
    {
        private PickerAlignment _alignment;
        private View _valueView;
        private ActionSheetPage _actionSheetPage;
        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private IActionSheetService ActionSheetService => AppContainer.Resolve<IActionSheetService>();

        public abstract ActionSheetPage GetActionSheetPage();

        public static readonly BindableProperty TemplateProperty = BindableProperty.Create(
        propertyName: nameof(Template),
        returnType: typeof(DataTemplate),
        declaringType: typeof(PickerControl),
        defaultValue: null,
        propertyChanged: OnTemplatePropertyChanged);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
        propertyName: nameof(Text),
        returnType: typeof(string),
        declaringType: typeof(PickerControl),
        defaultValue: null);

        protected PickerControl()
        {
            InitializeComponent();

            // Set in the protected constructor, so every subclass opens its action sheet through
            // this command without extra setup.
            Command = new Command(ShowActionSheet);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public PickerAlignment Alignment
        {
            get => _alignment;
            set
            {
                if (_alignment != value)
                {
                    _alignment = value;
                    OnPropertyChanged(nameof(Alignment));
                    // LabelOptions and ValueOptions are derived from Alignment and have no
                    // setters, so their change notices must be raised here or bound layouts keep
                    // the old sides.
                    OnPropertyChanged(nameof(LabelOptions));
                    OnPropertyChanged(nameof(ValueOptions));
                }
            }
        }

        public LayoutOptions LabelOptions
        {
            // Start puts the label at StartAndExpand and the value at EndAndExpand; any other
            // alignment swaps them.
            get => Alignment == PickerAlignment.Start ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand;
        }

        public LayoutOptions ValueOptions
        {
            get => Alignment == PickerAlignment.Start ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand;
        }

        public DataTemplate Template
        {
            get => (DataTemplate)GetValue(TemplateProperty);
            set => SetValue(TemplateProperty, value);
        }

        public View ValueView
        {
            get => _valueView;
            set
            {
                if (_valueView != value)
                {
                    _valueView = value;
                    OnPropertyChanged(nameof(ValueView));
                }
            }
        }

        private async void ShowActionSheet()
        {
            try
            {
                _actionSheetPage = GetActionSheetPage();

                // A null page from the subclass means nothing is shown.
                if (_actionSheetPage != null)
                {
                    await ActionSheetService.DisplayActionSheetAsync(_actionSheetPage);
                }
            }
            catch (System.Exception ex)
            {
                // This async void method has no caller to observe exceptions, so they are handled
                // here.
                App.HandleLocalizedException("UnableToLoadPageContent", ex);
            }
        }

        private static void OnTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PickerControl picker)
            {
                // View creation and the ValueView update are queued to the main thread because
                // they build UI elements.
                Device.BeginInvokeOnMainThread(() => picker.OnTemplateChanged((DataTemplate)newValue));
            }
        }

        private void OnTemplateChanged(DataTemplate template)
        {
            // A null template leaves the previous ValueView in place.
            if (template != null)
            {
                var element = (View)template.CreateContent();
                // Bindings inside the template therefore resolve against the picker's own
                // properties, such as Text.
                element.BindingContext = this;
                ValueView = element;
            }
        }
    }
}
