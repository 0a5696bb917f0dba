using System.ComponentModel;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Keeps a label's text in upper case, whatever is set or bound to it.
    /// </summary>
    public class LabelUpperCaseBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label label)
        {
            base.OnAttachedTo(label);
            label.PropertyChanged += OnLabelPropertyChanged;
            ToUpperCase(label);
        }

        protected override void OnDetachingFrom(Label label)
        {
            label.PropertyChanged -= OnLabelPropertyChanged;
            base.OnDetachingFrom(label);
        }

        private void OnLabelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
                ToUpperCase((Label)sender);
        }

        private static void ToUpperCase(Label label)
        {
            var upperCase = label.Text?.ToUpperInvariant();
            // Setting the same text raises no change, so this does not loop.
            if (upperCase != label.Text)
                label.Text = upperCase;
        }
    }
}
