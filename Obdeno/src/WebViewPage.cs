/*
 * Builds the page in code: a navigation bar showing the title, stacked above a web view whose
 * Source is bound to the view model's WebViewUrl.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Web page in a modal, under a navigation bar showing the title (NavigationService.ShowWebView).
    /// </summary>
    public class WebViewPage : BaseContentPage<WebViewPageViewModel>
    {
        public WebViewPage(string url, string title)
        {
            ViewModel = new WebViewPageViewModel { WebViewUrl = url };
            _navigationBar = new NavigationBar { Title = title };

            var webView = new WebView { VerticalOptions = LayoutOptions.FillAndExpand };
            webView.SetBinding(WebView.SourceProperty, nameof(WebViewPageViewModel.WebViewUrl));

            // The rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes the stack fill the whole
            // absolute layout proportionally.
            Children.Add(new StackLayout
            {
                Spacing = 0,
                Children = { _navigationBar, webView }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }
    }
}
