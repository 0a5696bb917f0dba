/*
 * Drives navigation through PageFlowManager, which exposes a root page with a modal stack and a
 * tabbed page whose tabs each hold a navigation stack. Push helpers and presenters build a page
 * through a factory and push it either onto the current stack or as a modal. Many then await a
 * task exposed by that page, so the caller gets the user's result only when the page completes it.
 * The current stack is resolved the same way in each place: the top modal if one is shown, else
 * the selected tab's page, else the root page. Tab switches are usually followed by a pop to root,
 * so the destination starts at its first page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Obdeno
{
    public class NavigationService : INavigationService
    {
        #region Push Helpers
        public async Task NavigateToCategory(string categoryId)
        {
            // Going home first pops a modal and resets the Home tab, so the category page lands
            // directly above the Home root.
            await NavigateToHome();
            await CreateAndPushPageAsync(() => new CategoryPage(categoryId));
        }

        public async Task NavigateToCategoryList(string categoryId)
        {
            await CreateAndPushPageAsync(() => new CategoryListPage(categoryId));
        }

        /// <summary>
        /// With the defaults, the Home tab is reset and the page appears without animation; with
        /// popToRoot false, the page is pushed onto whatever stack is current.
        /// </summary>
        public async Task NavigateToShopCategory(string categoryId, bool animate = false, bool popToRoot = true)
        {
            if (popToRoot)
                await NavigateToHome();
            
            // The cast selects the constructor overload that takes a string rather than the
            // refinement list, since a bare null would match both.
            await CreateAndPushPageAsync(() => new ShopCategoryPage(categoryId, (string)null), animate);
        }

        /// <summary>
        /// Pushes onto the current stack without popping, carrying the chosen refinements into the
        /// new page.
        /// </summary>
        public async Task NavigateToShopCategory(string categoryId, IEnumerable<(string, RefinementOption)> refine)
        {
            await CreateAndPushPageAsync(() => new ShopCategoryPage(categoryId, refine));
        }

        public async Task NavigateToShopCategory(Category category)
        {
            await CreateAndPushPageAsync(() => new ShopCategoryPage(category.Id, category.Name));
        }

        public async Task NavigateToHome()
        {
            // ShowHome runs after this and checks again for a remaining modal before resetting the
            // Home stack.
            await PopModalAsync();
            await ShowHome();
        }

        public async Task NavigateToProfile()
        {
            await PageFlowManager.TabbedPage.SelectTab(TabType.Profile, false);
            await PopToRootAsync();
        }

        public async Task NavigateToProduct(string productId)
        {
            // The product page opens on a freshly reset Home stack, whichever tab was selected
            // before.
            await PageFlowManager.TabbedPage.SelectTab(TabType.Home, false);
            await PopToRootAsync();

            await CreateAndPushPageAsync(() => new ProductPage(new ProductPageViewModel(productId)));
        }

        public async Task NavigateToOutfit(string outfitID)
        {
            // The same reset as NavigateToProduct, after which the ensemble page for the outfit id
            // is pushed onto Home.
            await PageFlowManager.TabbedPage.SelectTab(TabType.Home, false);
            await PopToRootAsync();
            await PresentEnsemblePage(outfitID);
        }
        #endregion

        #region TabBar Activation
        public async Task ShowWishlist()
        {
            await PageFlowManager.TabbedPage.SelectTab(TabType.Wishlist, false);
            await PopToRootAsync();
        }
        public async Task ShowHome()
        {
            // The tab is selected without animation, and PopToRootAsync then also dismisses a
            // modal that is still open.
            await PageFlowManager.TabbedPage.SelectTab(TabType.Home, false);
            await PopToRootAsync();
        }

        public async Task ShowLoyaltyPage(LoyaltyMainPageViewModel.LoyaltyTabType tab)
        {
            await PageFlowManager.TabbedPage.SelectTab(TabType.Loyalty, false);
            // A guest who does not sign in stays on the current tab, whose stack is left as it is.
            if (!PageFlowManager.TabbedPage.IsTabSelected(TabType.Loyalty))
                return;
            await PopToRootAsync();
            // The Loyalty tab's stack is back at its root, the LoyaltyMainPage.
            var loyaltyMainPage = await PageFlowManager.TabbedPage.CurrentPage.GetCurrentPageAsync() as LoyaltyMainPage;
            loyaltyMainPage.ViewModel.ChangeTab(tab);
        }
        #endregion

        #region Other Popup Pages
        public async Task ShowWebView(string url, string title = null)
        {
            // Errors from building or pushing the web view are logged with the url instead of
            // being passed to the caller.
            try
            {
                await CreateAndPushModalAsync(() => new WebViewPage(url, title));
            }
            catch (Exception ex)
            {
                Logging.LogError($"Unable to load url: {url}", ex);
            }
        }

        public async Task ShowVideoPage(string url, string title = null)
        {
            await CreateAndPushModalAsync(() => new VideoPage(url, title));
        }

        public async Task ShowSizeChartPage()
        {
            await CreateAndPushModalAsync(() => new SizeChartPage());
        }

        public async Task ShowOrderTrackingPage(string trackingNo)
        {
            await CreateAndPushModalAsync(() => new OrderHistoryTrackingPage(trackingNo));
        }

        public async Task ShowMessage(string message, string image)
        {
            await CreateAndPushModalAsync(()=>new MessagePage(message, image));
        }

        #endregion

        #region Pop
        public async Task PopPageAsync()
        {
            // Pops from the same target a push would use, so a page pushed inside a modal is
            // popped from that modal's stack; when no target exists, nothing happens.
            var navigationPage = PageFlowManager.RootPage?.CurrentModal ??
                                 PageFlowManager.TabbedPage?.CurrentPage ??
                                 PageFlowManager.RootPage;

            if (navigationPage != null)
                await navigationPage.PopPageAsync();
        }

        public async Task PopToRootAsync()
        {
            // At most one modal is dismissed before the selected tab's stack goes back to its
            // root; unlike PopPageAsync, this dereferences RootPage and TabbedPage without null
            // checks.
            if (PageFlowManager.RootPage.CurrentModal != null)
                await PageFlowManager.RootPage.PopModalAsync();
            await PageFlowManager.TabbedPage.CurrentPage.PopToRootAsync();
        }

        public async Task PopToRootAsync(TabType tabType)
        {
            // Resets a named tab's stack, which need not be the selected one; a tab with no page
            // is skipped by ClearNavigationStack.
            var navPage = PageFlowManager.TabbedPage.GetPageForTab(tabType);
            await ClearNavigationStack(navPage);
        }


        public async Task ClearNavigationStack(NavigationPage tabNavPage)
        {
            if (tabNavPage != null)
            {
                await tabNavPage.PopToRootAsync();
            }
        }
        #endregion

        public NavigationPage GetPageForTab(TabType tabType)
        {
            return PageFlowManager.TabbedPage.GetPageForTab(tabType);
        }

        public bool CanPushModal()
        {
            // A modal can be pushed only while none is shown, and PushModalOrPageAsync uses this
            // to choose between the two kinds of push.
            return PageFlowManager.RootPage.CurrentModal == null;
        }

        public async Task PopModalAsync(bool animated = true)
        {
            // Without a root page, it returns a completed task instead of popping.
            if (PageFlowManager.RootPage != null)
                await PageFlowManager.RootPage.PopModalAsync(animated);
            else
                await Task.FromResult((PageBase)null);
        }

        public async Task<bool> CanPopPageAsync()
        {
            // Asks the same target that PopPageAsync would pop from, and answers false when there
            // is none.
            var navigationPage = PageFlowManager.RootPage?.CurrentModal ??
                                 PageFlowManager.TabbedPage?.CurrentPage ??
                                 PageFlowManager.RootPage;

            return navigationPage != null ? await navigationPage.CanPopPageAsync() : await Task.FromResult(false);
        }

        public Task<bool> CanPopModalAsync()
        {
            if (PageFlowManager.RootPage == null)
                return Task.FromResult(false);

            return PageFlowManager.RootPage.CanPopModalAsync();
        }
        #region Presentation

        public async Task<AddressResult> PresentAddressPage(Address address)
        {
            // Presenters like this one push the page and then await a task the page exposes, so
            // the result arrives only when the page completes that task and the caller's await
            // spans the user's whole interaction.
            var page = await CreateAndPushPageAsync(() => new AddressPage(address));
            return await page.AddressTask;
        }

        public async Task<CreditCardResult> PresentCreditCardPage(Payment payment)
        {
            // Same pattern as PresentAddressPage, with PaymentTask carrying the result.
            var page = await CreateAndPushPageAsync(() => new CreditCardPage(payment));
            return await page.PaymentTask;
        }

        public async Task PresentScanCodePage()
        {
            await CreateAndPushPageAsync(() => new ScanCodePage());
        }

        public async Task PresentNoConnectionPage(Func<Task> onReconnected = null)
        {
            // Unlike the other modal presenters, this one dismisses its own modal once
            // ReconnectTask finishes; onReconnected is handed to the page.
            var page = await CreateAndPushModalAsync(() => new NoConnectionPage(onReconnected));
            await page.ReconnectTask;
            await PopModalAsync();
        }

        public async Task<AskPageResult> PresentPushNotificationsAskPage()
        {
            // Both soft-ask presenters reuse AskPage and differ only in the view model that drives
            // it.
            var viewModel = new PushNotificationAskPageViewModel();
            var page = await CreateAndPushModalAsync(() => new AskPage(viewModel));
            return await page.SelectionTask;
        }

        public async Task<AskPageResult> PresentLocationAskPage()
        {
            var viewModel = new LocationServicesAskPageViewModel();
            var page = await CreateAndPushModalAsync(() => new AskPage(viewModel));
            return await page.SelectionTask;
        }

        public async Task SelectTab(TabType tab)
        {
            await PageFlowManager.TabbedPage.SelectTab(tab, false);
        }


        public async Task<SignUpPageResult> PresentSignUpPage(bool isRapid)
        {
            var page = await CreateAndPushModalAsync(() => new SignUpPage(isRapid));
            return await page.EntryTask;
        }

        public async Task<PreLogInPageResult> PresentPreLogInPage(bool isRapid)
        {
            var page = await CreateAndPushModalAsync(() => new PreLogInPage(isRapid));
            // Here the result task lives on the page's view model rather than on the page.
            return await page.ViewModel.EntryTask;
        }

        public async Task<User> PresentLogInPage(bool isRapid, string email)
        {
            var page = await CreateAndPushModalAsync(() => new LogInPage(isRapid, email));
            return await page.AuthenticationTask;
        }

        public async Task<Gender> PresentGenderPage()
        {
            // The page is built directly because PushModalOrPageAsync may show it either way: as a
            // modal without animation when no modal is open, otherwise on the open modal's stack.
            var page = new SelectGenderPage();
            await PushModalOrPageAsync(page);
            return await page.SelectionTask;
        }

        public async Task PresentLoadingPage()
        {
            // Pushed without animation onto the current stack; this variant always passes true,
            // while the modal one below passes isStartup through.
            var page = await CreateAndPushPageAsync(() => new LoadingPage(new LoadingPageViewModelBase(true)), false);
            await page.LoadingFinishedTask;
        }

        public async Task PresentLoadingPageModal(bool isStartup)
        {
            var page = await CreateAndPushModalAsync(() => new LoadingPage(new LoadingPageViewModelBase(isStartup)), false);
            await page.LoadingFinishedTask;
        }

        public async Task<IEnumerable<(string, RefinementOption)>> PresentRefinePage(IEnumerable<Refinement> refinements)
        {
            var page = await CreateAndPushPageAsync(() => new RefinePage(refinements));
            return await page.RefineTask;
        }
        
        public async Task<bool> PresentDeleteAccountPage()
        {
            var page = await CreateAndPushPageAsync(() => new DeleteAccountPage());
            return await page.AccountDeletedTask;
        }
        
        public async Task PresentSearchPage(string searchCriteria = null)
        {
            await CreateAndPushPageAsync(() => new SearchPage(searchCriteria));
        }

        public async Task PresentProfilePage()
        {
            await CreateAndPushPageAsync(() => new UserProfilePage());
        }

        public async Task PresentStoreLocatorPage()
        {
            await CreateAndPushPageAsync(() => new StoreLocatorPage());
        }

        public async Task PresentProductPage(ProductPageViewModel viewModel)
        {
            await CreateAndPushPageAsync(() => new ProductPage(viewModel));
        }

        public async Task PresentNotificationLandingPage(MarketingCloudMessage message)
        {
            await CreateAndPushPageAsync(() => new NotificationLandingPage(message));
        }

        public async Task PresentResetPasswordPage(string email)
        {
            await CreateAndPushPageAsync(() => new ResetPasswordPage(email));
        }

        public async Task PresentLoyaltyOfferPage(LoyaltyOffer offer)
        {
            await CreateAndPushPageAsync(() => new LoyaltyOfferPage(offer));
        }

        public async Task PresentOrderDetailsPage(Order order)
        {
            await CreateAndPushPageAsync(() => new OrderDetailsPage(order));
        }

        public async Task<WelcomePageSelectionResult> PresentWelcomePage(bool isRunning)
        {
            // Pushed onto the current stack, not as a modal, and the selection comes from the
            // page's SelectionTask.
            var page = await CreateAndPushPageAsync(() => new RapidOnboardingWelcomePage(isRunning));
            return await page.SelectionTask;
        }

        public async Task PresentEnsemblePage(string ensembleId)
        {
            await CreateAndPushPageAsync(() => new EnsemblePage(ensembleId));
        }

        public async Task PresentResetPasswordSuccessPage()
        {
            await CreateAndPushPageAsync(() => new PasswordResetSuccessPage());
        }

        public async Task<Region> DisplaySelectCountryPage(bool animated)
        {
            // animated affects only the modal push; the returned Region comes from
            // SelectRegionTask.
            var page = await CreateAndPushModalAsync(() => new SelectCountryPage(), animated);
            return await page.SelectRegionTask;
        }

        public async Task<SelectLanguageResult> DisplaySelectLanguagePage(Country country, bool isRapidOnboarding, bool animated)
        {
            // The view model receives the negation of isRapidOnboarding as its second argument.
            var viewModel = new SelectLanguagePageViewModel(country, !isRapidOnboarding);
            var page = await CreateAndPushModalAsync(() => new SelectLanguagePage(viewModel), animated);
            return await page.SelectLanguageTask;
        }

        public async Task<SelectLanguageResult> DisplaySelectLanguagePageRapid(Country country)
        {
            var page = await CreateAndPushModalAsync(() => new SelectLanguageRapidPage(country), false);
            return await page.SelectLanguageTask;
        }

        public async Task PresentImageGalleryPage(IEnumerable<string> images, int index, bool enableCrop)
        {
            await CreateAndPushModalAsync(() => new ImageGalleryPage(images, index,enableCrop));
        }

        public async Task<User> PresentEditProfilePage(User user)
        {
            var page = await CreateAndPushPageAsync(() => new EditProfilePage(user));
            return await page.ProfileTask;
        }
        #endregion
        #region Push
        

        public async Task<T> CreateAndPushPageAsync<T>(Func<T> createPage, bool animate = true)
            where T : PageBase
        {
            // The factory runs before the push, and the typed page is returned after the push
            // completes, so callers can await tasks defined on the concrete page type;
            // construction errors surface here before anything is pushed.
            var page = createPage.Invoke();
            await PushPageAsync(page, animate);
            return page;
        }

        public async Task<T> CreateAndPushModalAsync<T>(Func<T> createPage, bool animate = true)
            where T : PageBase
        {
            var page = createPage.Invoke();
            await PushModalAsync(page, animate);
            return page;
        }

        private async Task PushModalOrPageAsync(PageBase page)
        {
            
            // Modal pushes here are never animated, while the fallback page push keeps the default
            // animation.
            if (CanPushModal())
                await PushModalAsync(page, false);
            else
                await PushPageAsync(page);
        }

        private Task PushPageAsync(PageBase page, bool animated = true, bool force = false)
        {
            // Resolves the target stack in the same order as the pop helpers; with no root or
            // tabbed page, it returns a completed task and the page is not shown.
            var navigationPage = PageFlowManager.RootPage?.CurrentModal ??
                                 PageFlowManager.TabbedPage?.CurrentPage ??
                                 PageFlowManager.RootPage;

            return navigationPage != null ?
                navigationPage.PushPageAsync(page, animated, force) :
                Task.FromResult(false);
        }
        private Task PushModalAsync(PageBase page, bool animated = true, bool force = false)
        {
            // Modals always go on the root page's modal stack, with force passed through
            // unchanged.
            var rootPage = PageFlowManager.RootPage;
            return rootPage != null ? rootPage.PushModalAsync(page, animated, force) : Task.FromResult(false);
        }
        #endregion
    }
}
