/*
 * Loads the NavigationBar layout, then looks up the title and extra button slots by their field
 * names; a field stays null if its element is absent.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Named elements of NavigationBar.xaml, and the loading of that layout.
    /// </summary>
    public partial class NavigationBar
    {
        private Label titleLabel;
        private ContentView titleContent;
        private ContentView additionalLeftButtonContent;
        private ContentView additionalCenterRightButtonContent;
        private ContentView additionalRightButtonContent;

        private void InitializeComponent()
        {
            XamlLayoutLoader.TryLoad(this, typeof(NavigationBar));
            titleLabel = this.FindByName<Label>(nameof(titleLabel));
            titleContent = this.FindByName<ContentView>(nameof(titleContent));
            additionalLeftButtonContent = this.FindByName<ContentView>(nameof(additionalLeftButtonContent));
            additionalCenterRightButtonContent = this.FindByName<ContentView>(nameof(additionalCenterRightButtonContent));
            additionalRightButtonContent = this.FindByName<ContentView>(nameof(additionalRightButtonContent));
        }
    }
}
