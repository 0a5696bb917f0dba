using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Size picker of the product page: shows the chosen full size and, on tap, an action sheet of
    /// the sizes in Values (sizes without an orderable SKU are disabled); the size chosen there
    /// becomes Value.
    /// </summary>
    public class SizePickerControl : PickerControl<SizeItemViewModel>
    {
        public SizePickerControl()
        {
            Template = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Value.FullSize");
                return label;
            });
        }

        public override ActionSheetPage GetActionSheetPage()
        {
            if (Values == null)
                return null;

            return new ActionSheetPage(new ActionSheetPageViewModel<SizeItemViewModel>
            {
                ActionSheetTitle = Text,
                Items = Values,
                ValueResultCommand = ApplyValueChangeCommand,
                AutoDismissOnItemSelected = true
            });
        }
    }
}
