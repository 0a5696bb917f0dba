/*
 * InitializeComponent passes this instance and its type to XamlLayoutLoader.TryLoad.
 */
namespace Obdeno
{
    /// <summary>
    /// Loading of TermsAndConditionsLabel.xaml.
    /// </summary>
    public partial class TermsAndConditionsLabel
    {
        private void InitializeComponent()
        {
            XamlLayoutLoader.TryLoad(this, typeof(TermsAndConditionsLabel));
        }
    }
}
