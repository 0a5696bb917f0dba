/*
 * App-wide navigation contract covering tab selection, category and product browsing, modal and
 * pushed pages, onboarding flows and stack popping. Many Present and Display methods return a task
 * whose result is what the user chose on that page, so callers await the page to get a gender,
 * region, language, user, refinement set or confirmation. CreateAndPushPageAsync and
 * CreateAndPushModalAsync take a factory instead of a page instance and return the created
 * PageBase subtype, so callers keep a typed reference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public interface INavigationService
    {
        Task NavigateToCategory(string categoryId);
        Task NavigateToCategoryList(string categoryId);
        /// <summary>
        /// Defaults are no animation and popToRoot true, unlike the page-push methods, whose
        /// animate defaults to true.
        /// </summary>
        Task NavigateToShopCategory(string categoryId, bool animate = false, bool popToRoot = true);
        /// <summary>
        /// refine has the same element types as the PresentRefinePage result, since tuple element
        /// names do not change the type, so that result can be passed straight in.
        /// </summary>
        Task NavigateToShopCategory(string categoryId, IEnumerable<(string, RefinementOption)> refine);
        Task NavigateToShopCategory(Category category);
        Task NavigateToHome();
        Task NavigateToProfile();
        Task ShowWishlist();
        Task NavigateToProduct(string productID);
        Task NavigateToOutfit(string outfitID);
        Task ShowHome();
        Task ShowLoyaltyPage (LoyaltyMainPageViewModel.LoyaltyTabType tab);
        Task ShowWebView(string url, string title = null);
        Task ShowVideoPage(string url, string title);
        Task ShowSizeChartPage();
        Task ShowOrderTrackingPage(string trackingNo);
        Task ShowMessage(string message, string image);
        Task PopModalAsync(bool animated = true);
        Task PopPageAsync();
        Task PopToRootAsync();
        /// <summary>
        /// Overload taking the TabType whose stack is popped.
        /// </summary>
        Task PopToRootAsync(TabType tabType);
        Task<bool> CanPopPageAsync();
        Task<bool> CanPopModalAsync();
        Task ClearNavigationStack(NavigationPage tabNavPage);
        NavigationPage GetPageForTab(TabType tabType);
        Task<AddressResult> PresentAddressPage(Address address);
        Task<CreditCardResult> PresentCreditCardPage(Payment payment);
        Task PresentScanCodePage();
        /// <summary>
        /// onReconnected is optional, defaults to null, and is an async callback with no arguments.
        /// </summary>
        Task PresentNoConnectionPage(System.Func<Task> onReconnected = null);
        Task SelectTab(TabType tab);
        Task<AskPageResult> PresentPushNotificationsAskPage();
        Task<AskPageResult> PresentLocationAskPage();
        Task<SignUpPageResult> PresentSignUpPage(bool isRapid);
        Task<PreLogInPageResult> PresentPreLogInPage(bool isRapid);
        Task<User> PresentLogInPage(bool isRapid, string email);
        Task<Gender> PresentGenderPage();
        Task PresentLoadingPage();
        Task PresentLoadingPageModal(bool isStartup);
        Task<bool> PresentDeleteAccountPage();
        Task<IEnumerable<(string id, RefinementOption option)>> PresentRefinePage(IEnumerable<Refinement> refinements);
        Task PresentSearchPage(string searchCriteria = null);
        Task PresentProfilePage();
        Task PresentStoreLocatorPage();
        Task PresentProductPage(ProductPageViewModel viewModel);
        Task PresentNotificationLandingPage(MarketingCloudMessage message);
        Task PresentResetPasswordPage(string email);
        Task PresentLoyaltyOfferPage(LoyaltyOffer offer);
        Task PresentOrderDetailsPage(Order order);
        Task<WelcomePageSelectionResult> PresentWelcomePage(bool isRunning);
        Task PresentEnsemblePage(string ensembleId);
        Task PresentResetPasswordSuccessPage();
        Task<Region> DisplaySelectCountryPage(bool animated);
        /// <summary>
        /// DisplaySelectLanguagePageRapid takes only a country; this form takes isRapidOnboarding
        /// and animated explicitly.
        /// </summary>
        Task<SelectLanguageResult> DisplaySelectLanguagePage(Country country, bool isRapidOnboarding, bool animated);
        Task<SelectLanguageResult> DisplaySelectLanguagePageRapid(Country country);
        /// <summary>
        /// index is an int position into images; enableCrop is set per call.
        /// </summary>
        Task PresentImageGalleryPage(IEnumerable<string> images, int index, bool enableCrop);
        Task<User> PresentEditProfilePage(User user);
        /// <summary>
        /// The where clause limits T to PageBase subtypes; animate defaults to true.
        /// </summary>
        Task<T> CreateAndPushPageAsync<T>(System.Func<T> createPage, bool animate = true) where T : PageBase;
        Task<T> CreateAndPushModalAsync<T>(System.Func<T> createPage, bool animate = true) where T : PageBase;
    }
}
