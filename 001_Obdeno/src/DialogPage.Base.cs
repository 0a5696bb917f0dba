using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Page shown as a dialog over the root page (NavigationPage.DisplayDialogAsync). Its
    /// AbsoluteLayout.LayoutBounds are where it comes to rest; a dialog that sets none fills the
    /// lower half of the screen. Lifecycle steps are handed on to DialogPageViewModel, whose
    /// CancelCommand is what a tap outside the dialog runs.
    /// </summary>
    public class DialogPage : XamlContentPage
    {
        public DialogPageViewModel DialogPageViewModel { get; protected set; }

        /// <summary>
        /// Dismisses the dialog as if it had been cancelled (back button).
        /// </summary>
        public virtual Task CancelAsync() => DialogPageViewModel.CancelAsync();

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            await DialogPageViewModel.OnPushed();
        }

        protected internal override async Task OnAppearing()
        {
            // Runs before DisplayDialogAsync reads the bounds; AutoSize (negative) width or
            // height means the dialog chose none.
            var bounds = AbsoluteLayout.GetLayoutBounds(this);
            if (bounds.Width < 0 || bounds.Height < 0)
            {
                var host = PageFlowManager.RootPage;
                AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, host.Height / 2, host.Width, host.Height / 2));
            }

            await base.OnAppearing();
            await DialogPageViewModel.OnAppearing();
        }

        protected internal override async Task OnAppeared()
        {
            await base.OnAppeared();
            await DialogPageViewModel.OnAppeared();
        }

        protected internal override async Task OnDisappearing()
        {
            await base.OnDisappearing();
            await DialogPageViewModel.OnDisappearing();
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            await DialogPageViewModel.OnDisappeared();
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            await DialogPageViewModel.OnPopped();
        }
    }
}
