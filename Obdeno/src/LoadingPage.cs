using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Loading screen shown while the configuration loads (LoadingPageViewModelBase, which starts
    /// loading when the page first appears). LoadingFinishedTask completes once loading has
    /// finished, whether or not the page is still shown.
    /// </summary>
    public class LoadingPage : BaseContentPage<LoadingPageViewModelBase>
    {
        public LoadingPage(LoadingPageViewModelBase viewModel)
        {
            HasSwipeBack = false;
            ViewModel = viewModel;
        }

        public Task<bool> LoadingFinishedTask => ViewModel.LoadingFinishedTask;
    }
}
