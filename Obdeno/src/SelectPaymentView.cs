/*
 * Builds the saved-payment list from the bound view model's Payments. Each item gets a horizontal
 * row of check, card icon, name and expired label, whose visibility follows that item's
 * properties. A tap on a row runs the list view model's SelectPaymentCommand with that row's item.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// List of saved payments bound to a SelectPaymentViewViewModel (its BindingContext): tapping a
    /// row selects it (SelectPaymentCommand); a check marks the selected row, with the card icon,
    /// name and an expired mark.
    /// </summary>
    public class SelectPaymentView : ContentView
    {
        public SelectPaymentView()
        {
            var list = new StackLayout();
            // CreateRow runs once per item, and each row's BindingContext becomes its payment
            // item, so the row bindings below resolve against PaymentMethodItemViewModel.
            BindableLayout.SetItemTemplate(list, new DataTemplate(CreateRow));
            list.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SelectPaymentViewViewModel.Payments));
            Content = list;
        }

        private View CreateRow()
        {
            var check = new Image { Source = Images.CHECK_IMAGE };
            check.SetBinding(IsVisibleProperty, nameof(PaymentMethodItemViewModel.IsSelected));

            var icon = new Image();
            icon.SetBinding(Image.SourceProperty, nameof(PaymentMethodItemViewModel.Image));
            icon.SetBinding(IsVisibleProperty, nameof(PaymentMethodItemViewModel.HasImage));

            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, nameof(PaymentMethodItemViewModel.Name));

            var expired = new Label { TextColor = Colors.BRAND_RED, VerticalOptions = LayoutOptions.Center };
            // This path resolves against the row's item, not the list's view model.
            expired.SetBinding(Label.TextProperty, "Localized[Expired]");
            expired.SetBinding(IsVisibleProperty, nameof(PaymentMethodItemViewModel.IsExpired));

            var tap = new TapGestureRecognizer();
            // The row's context is the item, so the command is reached through this view's
            // BindingContext (source: this), and "." passes the tapped item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext." + nameof(SelectPaymentViewViewModel.SelectPaymentCommand), source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { check, icon, name, expired } };
            row.GestureRecognizers.Add(tap);
            return row;
        }
    }
}
