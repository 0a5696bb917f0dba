using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Colour picker of the product page: shows the chosen colour's name and, on tap, an action
    /// sheet of the colours in Values; the colour chosen there becomes Value.
    /// </summary>
    public class ColorPickerControl : PickerControl<ColorItemViewModel>
    {
        public ColorPickerControl()
        {
            Template = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Value.Value");
                return label;
            });
        }

        public override ActionSheetPage GetActionSheetPage()
        {
            if (Values == null)
                return null;

            return new ActionSheetPage(new ActionSheetPageViewModel<ColorItemViewModel>
            {
                ActionSheetTitle = Text,
                Items = Values,
                ValueResultCommand = ApplyValueChangeCommand,
                AutoDismissOnItemSelected = true
            });
        }
    }
}
