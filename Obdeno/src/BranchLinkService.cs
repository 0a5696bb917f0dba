/*
 * Turns incoming Branch links into string key/value data and routes them. A link whose pid is
 * "instore" and that carries a region runs first-run onboarding, which sets the locale. Any other
 * link with a pid goes to the deep-link service, either now or once the tabbed page is
 * initialized. A link with no pid goes straight to deep-link handling. LinkProcessedTask lets
 * callers await the outcome, and GenerateLink gets short share URLs from the Branch SDK, whose
 * callbacks ReceivedUrl and UrlRequestError complete the pending request.
 */
using BranchXamarinSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public abstract class BranchLinkService : IBranchUrlInterface
    {
        protected const string DEEP_LINK_KEY = "af_dp";
        protected const string PID_KEY = "pid";

        private const string IN_STORE = "instore";

        /// <summary>
        /// This source is replaced rather than reset, so a task read before the replacement keeps
        /// the earlier outcome.
        /// </summary>
        protected TaskCompletionSource<bool> _linkProcessedTaskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Holds a copy of link data that arrived before the tabbed page existed;
        /// OnTabbedPageInitialized consumes it.
        /// </summary>
        private Dictionary<string, string> _deferredData;
        private TaskCompletionSource<string> _generateLinkCompletionSource;
        /// <summary>
        /// Set by UrlRequestError so GenerateLink can tell an error message from a URL, because
        /// both arrive through the same string completion source.
        /// </summary>
        private bool _generateLinkError;

        protected BranchLinkService()
        {
            App.TabbedPageInitialized += OnTabbedPageInitialized;
            // Each time the app disappears a fresh pending task is created, so anyone awaiting
            // after a resume waits for the next link instead of a stale result.
            App.OnDisappear += (s, e) => _linkProcessedTaskCompletionSource = new TaskCompletionSource<bool>();
        }

        public Dictionary<string, string> LinkData { get; private set; } = new Dictionary<string, string>();
        public Task<bool> LinkProcessedTask => _linkProcessedTaskCompletionSource.Task;

        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        private IBranchApi BranchApi => AppContainer.Resolve<IBranchApi>();

        private IBrandApiKeys ApiKeys => BrandContainer.Resolve<IBrandApiKeys>();

        private DeepLinkService DeepLinkService => AppContainer.Resolve<DeepLinkService>();

        private UserManager UserMgr => AppContainer.Resolve<UserManager>();

        public bool IsFirstRun { get; set; }

        public async void HandleLink(string link)
        {
            // Exceptions are caught below because an async void method gives callers no task to
            // observe them.
            _linkProcessedTaskCompletionSource = new TaskCompletionSource<bool>();
            Logging.Log("HandledleLink called");

            try
            {
                var data = await BranchApi.GetLinkProperties(link, ApiKeys.BranchApiKey);

                // An empty property set falls through and completes with false, the same as a
                // failure.
                if (data.Any())
                {
                    await HandleLinkInternal(ConvertLinkData(data));
                    return;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Error handling link", ex);
            }

            _linkProcessedTaskCompletionSource.TrySetResult(false);
        }

        public bool WasROLinkScanned()
        {
            // The match is case-insensitive. LinkData is assigned only for instore links that also
            // carry a region.
            return LinkData.TryGetValue(PID_KEY, out string pid) && pid.Equals(IN_STORE, StringComparison.OrdinalIgnoreCase);
        }

        public async Task<string> GenerateLink(string linkUrl, string name, string description, string imageUrl)
        {
            _generateLinkError = false;
            // The SDK callbacks complete whichever source is current, so it must be created before
            // GetShortURL is called.
            _generateLinkCompletionSource = new TaskCompletionSource<string>();

            var properties = new BranchLinkProperties();
            properties.controlParams.Add(DEEP_LINK_KEY, linkUrl);
            properties.controlParams.Add(PID_KEY, "share");
            properties.controlParams.Add("utm_campaign", "sharelinks");
            properties.feature = "pdpshare";
            properties.channel = "app";

            var buo = new BranchUniversalObject
            {
                title = name,
                contentDescription = description,
                imageUrl = imageUrl
            };

            // Passing this registers the service as the callback target, so the result arrives
            // through ReceivedUrl or UrlRequestError.
            Branch.GetInstance().GetShortURL(this, buo, properties);

            string result = await _generateLinkCompletionSource.Task;

            if (_generateLinkError)
                throw new Exception(result);

            return result;
        }

        protected Dictionary<string, string> ConvertLinkData(Dictionary<string, object> data)
        {
            // Values that are not strings become null through "as" and are dropped, e.g.
            // {"pid":"share","count":3} yields only {"pid":"share"}.
            return data.Select(kvp => new KeyValuePair<string, string>(kvp.Key, kvp.Value as string))
                                    .Where(kvp => kvp.Value != null)
                                    .ToDictionary(d => d.Key, d => d.Value);
        }

        protected async Task HandleLinkInternal(Dictionary<string, string> data)
        {
            LogHandleLink(data);

            if (data.TryGetValue(PID_KEY, out string pid))
            {
                // An instore link without a region skips onboarding but still continues to the
                // deep-link handling below.
                if (string.Equals(pid, IN_STORE, StringComparison.OrdinalIgnoreCase) && data.TryGetValue("region", out string region))
                {
                    LinkData = data;
                    await HandleRapidOnboardingLink(region);
                }

                if (App.IsTabbedPageInitialized)
                {
                    await HandleDeferredLinks(data);
                }
                else
                {
                    // Only one early link is kept: a second one arriving before initialization
                    // replaces the first.
                    _deferredData = new Dictionary<string, string>(data);
                }
            }
            else
            {
                Logging.Log("no pid");
                await HandleDeepLink(data);
            }

            // Completes with true even when the data had no deep-link key to act on.
            _linkProcessedTaskCompletionSource.TrySetResult(true);
        }

        private async Task HandleRapidOnboardingLink(string regionCode)
        {
            if (IsFirstRun)
            {
                NotificationsManager.PostponeRequestForPermission();
                LocationManager.PostponeRequestForPermission();

                // Set gender as undefined
                await UserMgr.SaveUserGender(Gender.Undefined);

                // Region lookup needs the region list, so this waits for loading first; an unknown
                // code leaves the locale unchanged.
                await RegionMgr.RegionsLoadedTask;

                HandleRegionsLoaded(regionCode);
            }
        }

        private async Task HandleDeferredLinks(Dictionary<string, string> data)
        {
            await HandleDeepLink(data);
        }

        private void LogHandleLink(Dictionary<string, string> data)
        {
            Logging.Log("handling Branch link:");
            Logging.LogObject(data);
        }

        /// <summary>
        /// Implemented by subclasses; ConvertLinkData and HandleLinkInternal are protected so a
        /// subclass can use them.
        /// </summary>
        public abstract void HandleLink(Dictionary<string, object> data);

        private async Task HandleDeepLink(Dictionary<string, string> data)
        {
            data.TryGetValue(DEEP_LINK_KEY, out string deepLink);

            if (deepLink != null)
            {
                await DeepLinkService.Handle(deepLink);
            }
        }

        private void HandleRegionsLoaded(string regionCode)
        {
            Logging.LogObject(RegionMgr.Regions);

            var region = RegionMgr.GetRegionFromCode(regionCode);

            if (region != null)
            {
                RegionMgr.SetLocaleInfo(region);
            }
        }

        private async void OnTabbedPageInitialized(object sender, EventArgs args)
        {
            if (_deferredData != null)
            {
                await HandleDeferredLinks(_deferredData);
                // Cleared after handling so a later initialization event does not replay the same
                // link.
                _deferredData = null;
            }
        }

        public void ReceivedUrl(string uri)
        {
            _generateLinkCompletionSource.TrySetResult(uri);
        }

        public void UrlRequestError(BranchError error)
        {
            _generateLinkError = true;
            _generateLinkCompletionSource.TrySetResult(error.ErrorMessage);
        }

        public void HandleError()
        {
            // Completes the pending link task with false so awaiters are not left waiting after an
            // error.
            _linkProcessedTaskCompletionSource.TrySetResult(false);
        }
    }
}
