using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Action sheet shown over the root page (NavigationPage.DisplayActionSheetAsync): a dimmed
    /// screen whose lower half lists the items of an ActionSheetPageViewModel. Tapping an item
    /// runs its ValueSelectedCommand; tapping the dimmed part or the close button runs
    /// CloseCommand. Dismissed is raised once the sheet has gone.
    /// </summary>
    public class ActionSheetPage : PageBase
    {
        public ActionSheetPage(PageViewModel viewModel)
        {
            BindingContext = viewModel;

            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            var dimArea = new BoxView { Color = Colors.DIALOG_BACKGROUND };
            dimArea.GestureRecognizers.Add(closeTap);
            Children.Add(dimArea, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var title = new Label { HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, "ActionSheetTitle");

            var items = new StackLayout();
            BindableLayout.SetItemTemplate(items, new DataTemplate(CreateItemView));
            items.SetBinding(BindableLayout.ItemsSourceProperty, "Items");

            var closeButton = new Button { Text = LocalizationService.GetText("Close") };
            closeButton.SetBinding(Button.CommandProperty, "CloseCommand");

            var sheet = new StackLayout
            {
                BackgroundColor = Colors.BRAND_WHITE,
                Children = { title, new ScrollView { Content = items, VerticalOptions = LayoutOptions.FillAndExpand }, closeButton }
            };
            Children.Add(sheet, new Rectangle(0, 1, 1, 0.5), AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// Height of the sheet part, by which it slides in from below.
        /// </summary>
        public double SheetHeight => VisualDesign.DeviceHeight / 2;

        public event EventHandler Dismissed;

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// One row per item: its value as a button (a size shows its full size, with the dimension;
        /// disabled items cannot be chosen) and a mark when it is the selected one.
        /// </summary>
        private View CreateItemView()
        {
            var button = new Button { HorizontalOptions = LayoutOptions.FillAndExpand };
            button.SetBinding(Button.TextProperty, "Value");
            button.BindingContextChanged += (sender, args) =>
            {
                if (button.BindingContext is SizeItemViewModel size)
                    button.Text = size.FullSize;
            };
            button.SetBinding(IsEnabledProperty, "IsEnabled");
            button.SetBinding(Button.CommandProperty, new Binding("BindingContext.ValueSelectedCommand", source: this));
            button.SetBinding(Button.CommandParameterProperty, ".");

            var selectedMark = new Label { Text = "✓", VerticalOptions = LayoutOptions.Center };
            selectedMark.SetBinding(IsVisibleProperty, "IsSelected");

            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { button, selectedMark } };
        }
    }
}
