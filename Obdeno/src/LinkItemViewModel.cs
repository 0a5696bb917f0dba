/*
 * Represents one titled link whose command asks the browser service, resolved from AppContainer on
 * each use, to open the stored URL.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class LinkItemViewModel : PageViewModel
    {
        private string _title;
        private readonly string _url;

        private IBrowserService Browser => AppContainer.Resolve<IBrowserService>();

        public LinkItemViewModel(string title, string url) : base()
        {
            Title = title;
            _url = url;
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Builds a new Command on every read; with a null URL the command does nothing.
        /// </summary>
        public ICommand ActionCommand => new Command(OpenInBrowser);

        private void OpenInBrowser()
        {
            if (_url != null)
                Browser.OpenUrl(_url);
        }
    }
}
