using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// List of addresses bound to a SelectAddressViewViewModel (its BindingContext): tapping a row
    /// selects it (SelectAddressCommand), a check marks the selected row, and each row has an Edit
    /// button when the view model's IsEditButtonVisible is set (EditAddressCommand).
    /// </summary>
    public class SelectAddressView : ContentView
    {
        public SelectAddressView()
        {
            var list = new StackLayout();
            BindableLayout.SetItemTemplate(list, new DataTemplate(CreateRow));
            list.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SelectAddressViewViewModel.Addresses));
            Content = list;
        }

        private View CreateRow()
        {
            var check = new Image { Source = Images.CHECK_IMAGE, HorizontalOptions = LayoutOptions.Start };
            check.SetBinding(IsVisibleProperty, nameof(AddressItemViewModel.IsSelected));

            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, nameof(AddressItemViewModel.Name));

            var fullName = CreateLine(nameof(AddressItemViewModel.FullName));
            var line1 = CreateLine(nameof(AddressItemViewModel.Line1));
            var line2 = CreateLine(nameof(AddressItemViewModel.Line2));
            var phone = CreateLine(nameof(AddressItemViewModel.Phone));

            // The commands are the list's (this view's BindingContext), the row is the parameter.
            var edit = new Button { HorizontalOptions = LayoutOptions.Start };
            edit.SetBinding(Button.TextProperty, "Localized[Edit]");
            edit.SetBinding(Button.CommandProperty, new Binding("BindingContext." + nameof(SelectAddressViewViewModel.EditAddressCommand), source: this));
            edit.SetBinding(Button.CommandParameterProperty, ".");
            edit.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(SelectAddressViewViewModel.IsEditButtonVisible), source: this));

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext." + nameof(SelectAddressViewViewModel.SelectAddressCommand), source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var row = new StackLayout { Spacing = 0, Padding = new Thickness(0, 0, 0, 10), Children = { check, name, fullName, line1, line2, phone, edit } };
            row.GestureRecognizers.Add(tap);
            return row;
        }

        private static Label CreateLine(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
