using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The application's only Forms page; its content is the root NavigationPage, which stacks
    /// every other page (App sets Content = PageFlowManager.RootPage).
    /// </summary>
    public class MainPage : ContentPage
    {
    }
}
