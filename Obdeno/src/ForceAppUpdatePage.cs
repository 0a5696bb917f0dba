using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Dialog telling that this version may no longer be used; its button opens the app's store
    /// listing. It has no close button and cannot be tapped away (DialogService shows it without
    /// outside-tap dismissal).
    /// </summary>
    public class ForceAppUpdatePage : DialogPage
    {
        private IPlatform PlatformImp => AppContainer.Resolve<IPlatform>();
        private IBrandUris Uris => AppContainer.Resolve<IBrandUris>();

        public ForceAppUpdatePage()
        {
            DialogPageViewModel = new DialogPageViewModel();
            BindingContext = DialogPageViewModel;

            this.FindByName<Button>("updateButton").Command = new Command(() => PlatformImp.OpenApplicationsStore(Uris.AndroidPlayStoreUrl));
        }

        /// <summary>
        /// The back button leaves the prompt in place.
        /// </summary>
        public override Task CancelAsync() => Task.CompletedTask;
    }
}
