/*
 * Loads app configuration in a fixed order: defaults, then the remote config fetch, region data
 * and static configuration, moving LoadingProgress from 0 to 1 along the way. Initialize runs the
 * load under a semaphore and skips it once a load has succeeded; other code can await
 * LoadingFinishedTask. When the page is not the startup one, a successful load also closes the
 * modal loading page, resets the Home, MyBag and Wishlist tabs to their roots and broadcasts a
 * language-changed message.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class LoadingPageViewModelBase : PageViewModel, ILoadingProgress
    {
        private double _loadingProgress;
        private bool _hasFinishedLoading;

        private readonly bool _isStartup;

        private IRemoteConfig RemoteConfig => AppContainer.Resolve<IRemoteConfig>();
        private DefaultsManager DefaultsMgr => AppContainer.Resolve<DefaultsManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        private readonly System.Threading.SemaphoreSlim _initializationSemaphore = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Completed once, with true, by a successful LoadContent; this class never faults or
        /// cancels it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        public LoadingPageViewModelBase(bool isStartup) : base()
        {
            _isStartup = isStartup;
        }

        public double LoadingProgress
        {
            get => _loadingProgress;
            set => SetProperty(ref _loadingProgress, value);
        }

        public void IncrementProgress(double value)
        {
            LoadingProgress += value;
        }

        public Task<bool> LoadingFinishedTask => _taskCompletionSource.Task;

        protected async override Task Initialize()
        {
            await base.Initialize();

            try
            {
                //Ensure initialization only contains one method call at a time
                await _initializationSemaphore.WaitAsync();
                // LoadContent is awaited, so the semaphore is held until loading ends and a second
                // call finds _hasFinishedLoading set.
                if (!_hasFinishedLoading)
                    await LoadContent();
            }
            finally
            {
                _initializationSemaphore.Release();
            }
        }

        public async Task LoadContent()
        {
            // Progress moves in fixed thirds (0, 0.33, 0.67, 1), and IncrementProgress adds to
            // whatever value is current.
            LoadingProgress = 0;

            try
            {
                await DefaultsMgr.Initialize();
                LoadingProgress = 0.33;

                await RemoteConfig.FetchAndActivate();
                LoadingProgress = 0.67;

                RegionMgr.Load();

                StaticConfigurationManager.Initialize();
                LoadingProgress = 1;

                Logging.Log($" * Configuration: {StaticConfigurationManager.LgapiUrl ?? "null"}");

                if (!_isStartup)
                {
                    await NavService.PopModalAsync(true);
                    await RefreshApp();
                }

                // Only reached on success; after an exception the task stays pending and
                // _hasFinishedLoading stays false, so a later Initialize call loads again.
                _taskCompletionSource.SetResult(true);
                _hasFinishedLoading = true;
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        private async Task RefreshApp()
        {
            // Pops the three tabs concurrently and sends the message only after all of them have
            // finished.
            await Task.WhenAll(
                NavService.PopToRootAsync(TabType.Home),
                NavService.PopToRootAsync(TabType.MyBag),
                NavService.PopToRootAsync(TabType.Wishlist));

            MessagingCenter.Send<Application>(Application.Current, Messages.LANGUAGE_CHANGED);
        }
    }
}
