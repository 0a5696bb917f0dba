/*
 * A content view that creates its own view model as BindingContext before loading its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
	[XamlFilePath("Controls/NativeCheckout/TermsAndConditionsLabel.xaml")]
	public partial class TermsAndConditionsLabel : ContentView
	{
		public TermsAndConditionsLabel()
		{
			BindingContext = new TermsAndConditionsLabelViewModel();

			InitializeComponent();
		}
	}
}
