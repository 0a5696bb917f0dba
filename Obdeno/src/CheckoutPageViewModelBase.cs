/*
 * Shared base for checkout view models. It binds CloseCommand to a virtual Close, which by default
 * pops the modal page with animation; subclasses may replace that behavior.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class CheckoutPageViewModelBase : PageViewModel
    {
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public ICommand CloseCommand { get; private set; }

        public CheckoutPageViewModelBase()
        {
            CloseCommand = new Command(Close);
        }

        protected virtual async void Close()
        {
            await NavService.PopModalAsync(true);
        }
    }
}
