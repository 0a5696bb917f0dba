/*
 * Hosts a row of tabs. Each tab lazily builds its own NavigationPage, and these pages are stacked
 * in contentLayout. Showing a tab raises or adds its page, fades it in, then hides the previous
 * CurrentPage. Selection steps pass through a one-slot semaphore, so a tap cannot start while
 * another selection is still running. _lastSelectedTab records which tab carries the selected
 * mark. Lifecycle events reach this page and are forwarded to CurrentPage after the base handler
 * runs. Subclasses build tabs with CreateTab and hand them to RegisterPages.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System;

namespace Obdeno
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedContentPage : PageBase
    {
        BatchObservableCollection<TabViewModel> _tabs;
        TabViewModel _lastSelectedTab;
        /// <summary>
        /// Has a count of one, so SelectTab and PopToRootTab run one at a time. Both release it in
        /// finally, so a step that throws does not block later selections.
        /// </summary>
        readonly SemaphoreSlim _selectionSemaphore = new SemaphoreSlim(1);
        public TabbedContentPage()
        {
            TabTappedCommand = new Command<TabViewModel>(TabTapped);
            InitializeComponent();
            Tabs = new BatchObservableCollection<TabViewModel>();
            // XAML bindings resolve against this page's own Tabs and TabTappedCommand properties.
            BindingContext = this;
        }
        public NavigationPage CurrentPage { get; private set; }
        public BatchObservableCollection<TabViewModel> Tabs
        {
            get => _tabs;
            private set
            {
                if (_tabs != value)
                {
                    _tabs = value;
                    OnPropertyChanged();
                }
            }
        }
        public ICommand TabTappedCommand { get; private set; }
        protected void RegisterPages(params TabViewModel[] tabs)
        {
            Tabs.AddRange(tabs);
        }

        public bool IsTabSelected(TabType type)
        {
            // With no matching tab this yields null and the method returns false. SingleOrDefault
            // throws if two registered tabs share a type.
            var tab = _tabs.SingleOrDefault(t => t.Type == type);
            return tab != null && tab.IsSelected;
        }

        public async Task SelectTab(TabType type, bool animated = true)
        {
            var tab = _tabs.SingleOrDefault(t => t.Type == type);
            await SelectTab(tab, animated);
        }

        protected TabViewModel CreateTab(
            TabType type,
            string titleKey,
            IStateImages images,
            Func<PageBase> createContent,
            Func<int> readBadgeValue = null,
            bool requiresAuthentication = false
        )
        {
            // The title is localized once, here. Page starts null so that ShowTab builds the
            // NavigationPage on first display. The Loyalty tab is hidden unless the loyalty
            // feature flag is on.
            return new TabViewModel
            {
                Type = type,
                TitleKey = titleKey,
                Title = LocalizationService.GetText(titleKey),
                Images = images,
                CreateContent = createContent,
                Page = null,
                ReadBadgeValue = readBadgeValue,
                RequiresAuthentication = requiresAuthentication,
                IsVisible = type != TabType.Loyalty || FeatureFlagManager.IsUsingLoyalty
            };
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            if (CurrentPage != null)
                await CurrentPage.OnPopped();
        }

        protected internal override async Task OnDisappearing()
        {
            await base.OnDisappearing();
            if (CurrentPage != null)
                await CurrentPage.OnDisappearing();
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            if (CurrentPage != null)
                await CurrentPage.OnDisappeared();
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            // Badge counts are re-read for every tab each time this page appears, before
            // CurrentPage gets its own appearing call.
            if (Tabs != null)
                foreach (var tab in Tabs)
                {
                    tab.UpdateBadgeValue();
                }
            if (CurrentPage != null)
                await CurrentPage.OnAppearing();
        }

        protected internal override async Task OnAppeared()
        {
            await base.OnAppeared();
            if (CurrentPage != null)
                await CurrentPage.OnAppeared();
        }
        async Task PopToRootTab(TabViewModel tab)
        {
            await _selectionSemaphore.WaitAsync();
            try
            {
                var page = NavService.GetPageForTab(tab.Type);
                // Only moves the selected mark; the shown page is not switched here.
                SetTabSelected(tab);
                // The stack is cleared only when it holds pages beyond its root.
                if (page.HasMoreThanOnePage())
                {
                    await NavService.ClearNavigationStack(page);
                }
            }
            finally
            {
                _selectionSemaphore.Release();
            }
        }

        async Task SelectTab(TabViewModel tab, bool animated = true)
        {
            await _selectionSemaphore.WaitAsync();
            try
            {
                if (tab.RequiresAuthentication)
                {
                    // Keeps the previously selected tab marked while sign-in runs. If the user
                    // does not sign in, we return here and that earlier tab stays selected. With
                    // no earlier tab there is nothing to keep marked.
                    if (_lastSelectedTab != null)
                        SetTabSelected(_lastSelectedTab);
                    var authenticatedUser = await PageFlowManager
                        .EnsureAuthenticatedUser(AuthenticationContext.Unspecified);
                    // With no signed-in user the tab is neither shown nor marked.
                    if (authenticatedUser == null)
                    {
                        return;
                    }
                }
                // Marking happens after a successful show, so if ShowTab throws the selection mark
                // is not moved to this tab.
                await ShowTab(tab, animated);
                SetTabSelected(tab);
            }
            finally
            {
                _selectionSemaphore.Release();
            }
        }

        void SetTabSelected(TabViewModel selectedTab)
        {
            // Re-selecting the tab that is already marked leaves it marked rather than toggling it
            // off.
            if (_lastSelectedTab != null && _lastSelectedTab != selectedTab)
            {
                _lastSelectedTab.IsSelected = false;
            }
            selectedTab.IsSelected = true;
            _lastSelectedTab = selectedTab;
        }

        async Task ShowTab(TabViewModel tab, bool animated)
        {
            // Because && binds tighter than ||, this returns when the tab is null, or when its
            // page already exists and is the current one.
            if (tab == null || tab.Page != null && tab.Page == CurrentPage) return;
            var isPageExist = tab.Page != null;
            if (!isPageExist)
            {
                var page = new NavigationPage();
                // The content is pushed without animation, since the wrapper itself is not yet on
                // screen. Only a reused page gets the explicit OnAppearing and OnAppeared calls.
                await page.PushPageAsync(tab.CreateContent(), animated: false);
                tab.Page = page;
            }
            else
            {
                await tab.Page.OnAppearing();
            }
            // When animated, the page starts transparent and fades to full opacity over 150 ms.
            tab.Page.Opacity = animated ? 0 : 1;
            tab.Page.IsVisible = true;
            if (contentLayout.Children.Contains(tab.Page))
            {
                contentLayout.RaiseChild(tab.Page);
            }
            else
            {
                // The proportional rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All makes the
                // page fill the whole layout.
                contentLayout.Children.Add(tab.Page, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            if (animated) await tab.Page.FadeTo(1, 150);
            if (isPageExist)
            {
                await tab.Page.OnAppeared();
            }
            // The old page is hidden only after the new one is on top, so it stays underneath
            // while the new page fades in.
            if (CurrentPage != null)
            {
                await CurrentPage.OnDisappearing();
                CurrentPage.IsVisible = false;
                await CurrentPage.OnDisappeared();
            }
            CurrentPage = tab.Page;
        }

        /// <summary>
        /// async void, so nothing awaits this method. Exceptions are caught here and reported as a
        /// localized error.
        /// </summary>
        private async void TabTapped(TabViewModel tab)
        {
            try
            {
                if (IsShowingShopTab(tab.Type))
                {
                    await PopToRootTab(tab);
                    return;
                }

                await SelectTab(tab);
            }
            catch (Exception ex)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", ex);
            }
        }

        private bool IsShowingShopTab(TabType tabType)
        {
            if (tabType.Equals(TabType.Home))
            {
                // True when Home is tapped while Home is already marked, or while no tab has been
                // selected yet.
                return _lastSelectedTab == null || _lastSelectedTab.Type.Equals(TabType.Home);
            }

            return false;
        }
    }
}
