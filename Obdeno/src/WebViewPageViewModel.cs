/*
 * Page view model exposing a web page URL that notifies bindings when assigned.
 */
namespace Obdeno
{
    public class WebViewPageViewModel : PageViewModel
    {
        public string _webViewUrl;

        public string WebViewUrl
        {
            get => _webViewUrl;
            set => SetProperty(ref _webViewUrl, value);
        }
    }
}
