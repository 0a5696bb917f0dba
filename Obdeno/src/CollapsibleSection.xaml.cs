/*
 * A collapsible section for Xamarin.Forms, with a tappable header and a detail area built from a
 * DataTemplate. The control is its own binding context, so its XAML reads StateImage,
 * IsDetailVisible, DetailHeightRequest and HeaderTappedCommand straight from this instance. A
 * header tap runs the bound ToggleCommand. A change to IsDetailVisible swaps the state icon and
 * queues a fade of the detail container. Size requests count the detail height only while the
 * detail is visible. Setting IsOpen to true while the detail is hidden takes the same path as a
 * header tap.
 */
namespace Obdeno
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollapsibleSection
    {
        /// <summary>
        /// The template is applied later on the main thread, so the detail content is built after
        /// this property set returns, not during it.
        /// </summary>
        public static readonly BindableProperty TemplateProperty = BindableProperty.Create("Template", typeof(DataTemplate), typeof(CollapsibleSection), default(DataTemplate), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            var expander = (CollapsibleSection)bindable;
            Device.BeginInvokeOnMainThread(() =>
            {
                expander.OnTemplateChanged((DataTemplate)newValue);
            });
        });

        public static readonly BindableProperty ToggleCommandProperty = BindableProperty.Create("ToggleCommand", typeof(Command), typeof(CollapsibleSection));

        public static readonly BindableProperty ExpandedCommandProperty = BindableProperty.Create("ExpandedCommand", typeof(Command), typeof(CollapsibleSection));

        public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(CollapsibleSection));

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create("IsOpen", typeof(bool), typeof(CollapsibleSection), false);

        private string _stateImage;

        private bool _isDetailVisible;

        /// <summary>
        /// -1 means no extra height; OnSizeRequest uses this value only when it is greater than -1.
        /// </summary>
        private double _detailHeightRequest = -1;

        public CollapsibleSection()
        {
            this.InitializeComponent();
            this.StateImage = Images.COLLAPSIBLE_SECTION_CLOSED;
            // Setting the binding context to the control itself lets the header and detail
            // bindings in the XAML resolve to the properties below.
            this.BindingContext = this;
        }

        public DataTemplate Template
        {
            get => (DataTemplate)this.GetValue(TemplateProperty);
            set => this.SetValue(TemplateProperty, value);
        }

        public Command ToggleCommand
        {
            get => (Command)this.GetValue(ToggleCommandProperty);
            set => this.SetValue(ToggleCommandProperty, value);
        }

        public Command ExpandedCommand
        {
            get => (Command)this.GetValue(ExpandedCommandProperty);
            set => this.SetValue(ExpandedCommandProperty, value);
        }

        public string Name
        {
            get => (string)this.GetValue(NameProperty);
            set => this.SetValue(NameProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)this.GetValue(IsOpenProperty);
            set => this.SetValue(IsOpenProperty, value);
        }

        public string StateImage
        {
            get => this._stateImage;
            set
            {
                if (this._stateImage != value)
                {
                    this._stateImage = value;
                    this.OnPropertyChanged(nameof(this.StateImage));
                }
            }
        }

        public View DetailView
        {
            get => this.detailContainer.Content;
            set
            {
                if (this.detailContainer.Content != value)
                {
                    this.detailContainer.Content = value;
                    this.OnPropertyChanged(nameof(this.DetailView));
                }
            }
        }

        public bool IsDetailVisible
        {
            get => this._isDetailVisible;
            set
            {
                if (this._isDetailVisible != value)
                {
                    this._isDetailVisible = value;
                    this.OnPropertyChanged(nameof(this.IsDetailVisible));
                    // The icon is updated before the fade is queued, so it changes at once while
                    // the animation starts on a later main-thread pass.
                    this.StateImage = value ? Images.COLLAPSIBLE_SECTION_OPENED : Images.COLLAPSIBLE_SECTION_CLOSED;
                    Device.BeginInvokeOnMainThread(async () => await this.IsDetailVisibleChanged());
                }
            }
        }

        public double DetailHeightRequest
        {
            get => this._detailHeightRequest;
            set
            {
                if (this._detailHeightRequest != value)
                {
                    this._detailHeightRequest = value;
                    this.OnPropertyChanged(nameof(this.DetailHeightRequest));
                }
            }
        }

        /// <summary>
        /// Each read builds a new Command that wraps HeaderTapped.
        /// </summary>
        public ICommand HeaderTappedCommand => new Command(this.HeaderTapped);

        [Obsolete]
        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            // A hidden section reserves no space, and neither part is measured.
            if (!this.IsVisible)
            {
                return new SizeRequest(Size.Zero);
            }

            var headerSizeRequest = this.header.GetSizeRequest(widthConstraint, heightConstraint);
            var detailSizeRequest = this.detailContainer.GetSizeRequest(widthConstraint, heightConstraint);

            if (this.IsDetailVisible)
            {
                var requestHeight = detailSizeRequest.Request.Height;
                var minimumHeight = detailSizeRequest.Minimum.Height;

                // Example: the detail requests 80 with a minimum of 40, DetailHeightRequest is
                // 120, and the header is 44 high. Both detail values become 120, so the request
                // and the minimum are each 164 high. A detail larger than 120 keeps its own size.
                if (this.DetailHeightRequest > -1)
                {
                    requestHeight = Math.Max(requestHeight, this.DetailHeightRequest);
                    minimumHeight = Math.Max(minimumHeight, this.DetailHeightRequest);
                }

                return new SizeRequest(new Size(headerSizeRequest.Request.Width, headerSizeRequest.Request.Height + requestHeight), new Size(headerSizeRequest.Minimum.Width, headerSizeRequest.Minimum.Height + minimumHeight));
            }
            else
            {
                // When collapsed, the detail was measured above, but only the header size is
                // returned.
                return new SizeRequest(new Size(headerSizeRequest.Request.Width, headerSizeRequest.Request.Height), new Size(headerSizeRequest.Minimum.Width, headerSizeRequest.Minimum.Height));
            }
        }

        private void OnTemplateChanged(DataTemplate dataTemplate)
        {
            // A null template clears the detail view.
            this.DetailView = (View)dataTemplate?.CreateContent();
        }

        private void HeaderTapped()
        {
            var cmd = this.ToggleCommand;
            // If ToggleCommand is null or refuses, nothing happens, and ExpandedCommand is skipped
            // as well.
            if (cmd?.CanExecute(this) == true)
            {
                cmd.Execute(this);
                // This check runs after the toggle executes, so ExpandedCommand fires only when
                // the toggle has left the detail visible, that is, when opening.
                if (this.IsDetailVisible)
                {
                    var expandedCommand = this.ExpandedCommand;
                    if (expandedCommand?.CanExecute(this) == true)
                    {
                        expandedCommand.Execute(this);
                    }
                }
            }
        }

        private async Task IsDetailVisibleChanged()
        {
            var opacity = 0d;

            if (this.IsDetailVisible)
            {
                // When opening, the opacity is reset to 0 so the detail fades in from invisible.
                // When closing, it fades from its current opacity to 0. Either way the fade takes
                // 250 ms.
                this.detailContainer.Opacity = 0;
                opacity = 1;
            }

            await this.detailContainer.FadeTo(opacity, 250, Easing.CubicIn);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Only an open request acts. Setting IsOpen to false does not close the section, and
            // opening still depends on ToggleCommand allowing it.
            if (propertyName == IsOpenProperty.PropertyName)
            {
                if (!this.IsDetailVisible && this.IsOpen)
                {
                    this.HeaderTapped();
                }
            }
        }
    }
}
