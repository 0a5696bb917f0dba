/*
 * Drives the app's screen sequences: first-run and returning startup, resume, region and language
 * choice, sign-up, login and permission prompts. Each step presents a page through NavService,
 * awaits its result and pops the modal before the next step. Incoming branch links feed a
 * rapid-onboarding path. A scanned RO link sends a user without authentication to the welcome page
 * and an authenticated user to coupon injection. Static flags shared by these flows record whether
 * this is the first run and whether a link or the welcome screen is being handled, and
 * DoResumeFlow reads them so it does not start a second link flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public static class PageFlowManager
    {
        /// <summary>
        /// Set by DoStartupFlow and cleared when DoFirstRunFlow ends. RapidSignUp and
        /// HandleIncomingBranchLink read it to choose their first-run behaviour.
        /// </summary>
        private static bool _isFirstRun = false;
        /// <summary>
        /// True while HandleIncomingBranchLink is between awaiting link processing and clearing the
        /// link data. DoResumeFlow skips link handling while it is set.
        /// </summary>
        private static bool _handlingBranchLink = false;
        /// <summary>
        /// True while the welcome page flow is open, which also stops DoResumeFlow from handling a
        /// link.
        /// </summary>
        private static bool _showedWelcomeScreen = false;
        /// <summary>
        /// Created by AskPermissions and completed once both prompts have finished. RapidSignUp
        /// awaits it, so it must have been created first, which happens only on the first run.
        /// </summary>
        private static TaskCompletionSource<bool> _askPermissionTaskSource;
        private static IDialogService DialogService => AppContainer.Resolve<IDialogService>();
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private static OffersManager OffersMgr => AppContainer.Resolve<OffersManager>();
        private static ILinkService LinkService => AppContainer.Resolve<ILinkService>();
        private static IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        private static LoyaltyManager LoyaltyMgr => AppContainer.Resolve<LoyaltyManager>();
        private static INavigationService NavService => AppContainer.Resolve<INavigationService>();
        private static IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();
        private static IPermissionsService PermissionsService => AppContainer.Resolve<IPermissionsService>();
        private static IUserCache UserCache => AppContainer.Resolve<IUserCache>();
        private static IRemoteConfig RemoteConfig => AppContainer.Resolve<IRemoteConfig>();
        /// <summary>
        /// InitializeTabbedPage replaces this value and pushes it onto RootPage, so RootPage must
        /// be set before that call.
        /// </summary>
        public static TabbedPage TabbedPage { get; set; }
        public static NavigationPage RootPage { get; set; }

        public static async Task DoStartupFlow()
        {
            // A run counts as the first when the user cache holds no keys. LinkService receives
            // the answer before either branch runs.
            _isFirstRun = await IsFirstRun();
            LinkService.IsFirstRun = _isFirstRun;
            if (_isFirstRun)
            {
                await DoFirstRunFlow();
            }
            else
            {
                await DoStartupFlowNotFirstRun();
            }
        }

        public static async Task DoResumeFlow()
        {
            // A link is handled with isRunning true only when no link flow or welcome flow is
            // already in progress. The remote config is then fetched and activated before the
            // static configuration is initialized again.
            if (!_handlingBranchLink && !_showedWelcomeScreen)
            {
                await HandleIncomingBranchLink(true);
            }

            await RemoteConfig.FetchAndActivate();
            StaticConfigurationManager.Initialize();
        }

        public static async Task DoSelectRegionFlow(bool isFirstRun)
        {
            // The country page appears only when there is more than one region. With a single
            // region, no selection or locale change happens here.
            if (RegionMgr.Regions.Count > 1)
            {
                var region = await NavService.DisplaySelectCountryPage(!isFirstRun);
                var currentRegionName = RegionMgr.CurrentRegion.Name;
                // Choosing a different region logs the user out and clears the user cache.
                if (region.Name != currentRegionName)
                {
                    await LogoutUser();
                }

                // Only the region's first country is used. For example, a region with one country
                // and two languages takes the else branch to the language page, while one with a
                // single language sets the locale directly and pops.
                var country = region.Countries.First();
                if (country.Languages.Count == 1)
                {
                    var language = country.Languages.FirstOrDefault();
                    RegionMgr.SetLocaleInfo(country.Code, language.Id);
                    await NavService.PopModalAsync(!isFirstRun);
                }
                else
                {
                    // The region page is popped before the language page opens, since only one
                    // modal is shown at a time; SelectLanguage pops the language page itself.
                    await NavService.PopModalAsync(!isFirstRun);
                    await SelectLanguage(region, isFirstRun);
                }
            }

            // After selection, the first run refreshes the location. Otherwise the loading page is
            // presented and LANGUAGE_CHANGED is sent so that listeners reload.
            if (isFirstRun)
            {
                LocationManager.RefreshLocation();
            }
            else
            {
                await NavService.PresentLoadingPageModal(false);
                MessagingCenter.Send(Application.Current, Messages.LANGUAGE_CHANGED);
            }
        }

        public static async Task<User> DoSignUpFlow(bool isRapid)
        {
            var result = await NavService.PresentSignUpPage(isRapid);
            var user = result.User;

            // The sign-up page is popped whatever the result. A null user means sign-up was
            // abandoned, and the pending link data is then cleared.
            await NavService.PopModalAsync();

            if (user != null)
            {
                // The stored gender is used when known. Otherwise the gender page asks for it.
                user.Gender = await UserMgr.GetUserGender();
                if (user.Gender == Gender.Undefined)
                {
                    user.Gender = await NavService.PresentGenderPage();
                }

                // Only rapid sign-up passes link data, so that RO coupons can be injected. Normal
                // sign-up passes an empty dictionary.
                var data = isRapid ? LinkService.LinkData : new Dictionary<string, string>();
                var isUseLocalAuthentication = result.UseLocalAuthentication;

                if (isRapid)
                {
                    user = await RapidSignUp(user, isUseLocalAuthentication, data);
                }
                else
                {
                    // SignUp returns null on any handled failure, so the user returned from this
                    // flow may be null even after the page supplied one.
                    user = await SignUp(user, isUseLocalAuthentication, data, false);
                    await NavService.PopModalAsync();
                }
            }
            else
            {
                LinkService.LinkData.Clear();
            }

            return user;
        }

        public static async Task AskPushNotificationsPermission()
        {
            var runtimePlatform = Device.RuntimePlatform;
            // On iOS the prompt page is shown every time. On Android it is shown only when the
            // notification status is not Allowed. Other platforms never see it.
            if (runtimePlatform == Device.iOS || (runtimePlatform == Device.Android && PermissionsService.GetNotificationsStatus() != PermissionStatusPref.Allowed))
            {
                var result = await NavService.PresentPushNotificationsAskPage();
                // Granting requests the system permission, and any other answer postpones the
                // request. The page is popped in both cases.
                if (result == AskPageResult.GRANT)
                {
                    await NotificationsManager.RequestForPermission();
                }
                else
                {
                    NotificationsManager.PostponeRequestForPermission();
                }
                await NavService.PopModalAsync(false);
            }
        }

        public static async Task AskLocationPermission()
        {
            var result = await NavService.PresentLocationAskPage();
            if (result == AskPageResult.GRANT)
            {
                // The location is refreshed after the request returns, whatever the user answered
                // to the system prompt.
                await PermissionsService.RequestLocationPermission();

                LocationManager.RefreshLocation();
            }
            else
            {
                LocationManager.PostponeRequestForPermission();
            }
            await NavService.PopModalAsync(false);
        }

        public static async Task<User> DoLoginFlow(bool isRapid)
        {
            var loginResult = await NavService.PresentPreLogInPage(isRapid);
            // The pre-login result may lead to login, account migration, a retry loop or rapid
            // sign-up. DoLoginFlowInternal chooses among these.
            return await DoLoginFlowInternal(loginResult, isRapid);
        }

        public static async Task DoScanFlow()
        {
            await ScanCode();
        }

        public static async Task InitializeTabbedPage()
        {
            TabbedPage = new TabbedPage();
            await RootPage.PushPageAsync(TabbedPage);
        }

        public static async Task ContinueOnboardingFlow()
        {
            // The gender is stored as Undefined before the modal is popped. ShopNow then shows the
            // gender page, but its result is discarded.
            await UserMgr.SaveUserGender(Gender.Undefined);

            await PopModalAsync();
            await ShopNow();
        }

        public static async Task HandleIncomingBranchLink(bool isRunning)
        {
            // Waits until the link service has finished processing, so WasROLinkScanned and
            // LinkData reflect the current link.
            await LinkService.LinkProcessedTask;

            _handlingBranchLink = true;

            // An RO link with no authenticated user starts rapid onboarding on the first run and
            // the welcome flow otherwise. An authenticated user goes straight to coupon injection.
            if (LinkService.WasROLinkScanned())
            {
                var user = await UserMgr.GetAuthenticatedUser();
                if (user == null)
                {
                    if (_isFirstRun)
                    {
                        await DoRapidOnboardingFlow();
                    }
                    else
                    {
                        await DoWelcomeFlow(isRunning);
                    }
                }
                else
                {
                    await InjectROCouponsIfQualified(LinkService.LinkData);
                }
            }

            // The link data is cleared at the end so the same link is not acted on again.
            LinkService.LinkData.Clear();
            _handlingBranchLink = false;
        }

        public static async Task<bool> IsFirstRun()
        {
            try
            {
                var keys = await UserCache.GetAllKeys();
                // An empty key set means a first run. Any failure while reading the cache also
                // counts as a first run.
                return !keys.Any();
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static async Task<User> EnsureAuthenticatedUser(AuthenticationContext context)
        {
            var user = await UserMgr.GetAuthenticatedUser();
            // A missing token counts as unauthenticated as well as a missing user. The dialog is
            // dismissed before the chosen flow starts.
            if (user?.Token == null)
            {
                var result = await DialogService.DisplayAuthenticationPage(context);
                await DialogService.DismissDialogAsync(true);

                try
                {
                    // A result other than LOGIN or SIGNUP leaves the user as fetched, which can be
                    // null or lack a token. A failure in either flow is reported and the same user
                    // is returned.
                    if (result == AuthResult.LOGIN)
                    {
                        user = await DoLoginFlow(false);
                    }
                    else if (result == AuthResult.SIGNUP)
                    {
                        user = await DoSignUpFlow(false);
                    }
                }
                catch (Exception ex)
                {
                    App.HandleException(LocalizationService.GetText("UnableToLoadPageContent"), ex);
                }
            }

            return user;
        }

        public static async Task DoNotifyMe(string code)
        {
            string email = await DialogService.PresentNotifyMeDialog();
            // A null or empty email means the dialog was cancelled. Otherwise the dialog is
            // dismissed only after the request is recorded, and then the confirmation is shown.
            if (!string.IsNullOrEmpty(email))
            {
                await ProductManager.AddNotifyMeRequest(email, code);
                await DialogService.DismissDialogAsync(true);
                await DialogService.PresentNotifyMeConfirmationDialog(email);
            }
        }

        #region PRIVATE

        private static async Task InjectROCouponsIfQualified(IDictionary<string, string> data)
        {
            var hasSignupCoupons = await OffersMgr.HasSignupCoupons();
            // A customer who already holds sign-up coupons gets the once-only dialog and no new
            // coupons.
            if (hasSignupCoupons)
            {
                await HandleAlreadyReceivedOffer();
                return;
            }

            await OffersMgr.InjectROCoupons();

            string source;
            // A rapid-onboarding sign-up is recorded only when the link data carries utm_source.
            if (data.TryGetValue("utm_source", out source))
            {
                await RapidOnboardingManager.AddRapidOnboardingSignup(true, source);
            }
        }

        private static async Task HandleAlreadyReceivedOffer()
        {
            // Before the tabbed page exists, the dialog is deferred to TabbedPageInitialized. The
            // anonymous handler is never detached, so it runs on every later raise of that event.
            if (App.IsTabbedPageInitialized)
            {
                await DisplayAlreadyReceivedOfferDialog();
            }
            else
            {
                App.TabbedPageInitialized += async delegate
                {
                    await DisplayAlreadyReceivedOfferDialog();
                };
            }
        }

        private static async Task DisplayAlreadyReceivedOfferDialog()
        {
            await DialogService.DisplaySimpleDialogAsync(
                LocalizationService.GetText("OnceOnlyLinkUsed"),
                LocalizationService.GetText("Continue")
            );
        }

        private static async Task DoRapidOnboardingFlow()
        {
            // The language page is shown only when the current region has exactly one country and
            // that country has more than one language. For example, one country with two languages
            // shows it, and two countries skip it.
            var hasOnlyOneCountry = RegionMgr.CurrentRegion.Countries.Count == 1;
            var hasMultipleLanguages = hasOnlyOneCountry && RegionMgr.CurrentRegion.Countries.First().Languages.Count > 1;
            if (hasOnlyOneCountry && hasMultipleLanguages)
            {
                await SelectLanguage(RegionMgr.CurrentRegion);
            }

            await LoadConfiguration();
            await DoWelcomeFlow(false);
        }

        private static async Task DoWelcomeFlow(bool isRunning)
        {
            // The flag stays set until the welcome page is popped, covering the whole login or
            // sign-up flow.
            _showedWelcomeScreen = true;

            var result = await NavService.PresentWelcomePage(isRunning);
            if (result == WelcomePageSelectionResult.EXISTING)
            {
                // The existing-user path clears the link data here. The sign-up path keeps it for
                // RapidSignUp's coupon injection and relies on DoSignUpFlow and the caller to
                // clear it.
                await DoLoginFlow(true);
                LinkService.LinkData.Clear();
            }
            else
            {
                await DoSignUpFlow(true);
            }

            await NavService.PopPageAsync();
            _showedWelcomeScreen = false;
        }

        private static async Task DoFirstRunFlow()
        {
            // The loading modal covers the wait for link processing, so the choice between rapid
            // onboarding and region selection is made with the link already known.
            await NavService.PresentLoadingPageModal(true);

            await LinkService.LinkProcessedTask;

            await NavService.PopModalAsync(false);

            if (LinkService.WasROLinkScanned())
            {
                await DoRapidOnboardingFlow();
            }
            else
            {
                await DoSelectRegionFlow(isFirstRun: true);
            }

            // Cleared only after the whole first-run flow, so RapidSignUp inside it still sees the
            // first run.
            _isFirstRun = false;
        }

        private static async Task DoStartupFlowNotFirstRun()
        {
            await LoadConfiguration();

            var gender = await UserMgr.GetUserGender();
            // When the gender is unknown, it is asked for, saved and applied before the page is
            // popped. The pending link is handled only after this step.
            if (gender == Gender.Undefined)
            {
                gender = await NavService.PresentGenderPage();
                await UserMgr.SaveUserGender(gender);
                await UserMgr.SetGender(gender);
                await PopModalAsync();
            }

            await HandleIncomingBranchLink(false);
        }

        /// <summary>
        /// Rapid-onboarding variant with no Back handling. It pops with the default animation and
        /// announces the language change itself.
        /// </summary>
        private static async Task SelectLanguage(Region region)
        {
            var country = region.Countries.FirstOrDefault();

            var result = await NavService.DisplaySelectLanguagePageRapid(country);
            await NavService.PopModalAsync();

            var language = result.Language;
            // The locale is keyed by the region's name, while DoSelectRegionFlow's single-language
            // path uses the country code.
            RegionMgr.SetLocaleInfo(region.Name, language.Id);

            MessagingCenter.Send(Application.Current, Messages.LANGUAGE_CHANGED);
        }

        /// <summary>
        /// Used by the region flow. A Back result sends the user to region selection again, which
        /// may return here, so the locale is set at the end of the innermost call.
        /// </summary>
        private static async Task SelectLanguage(Region region, bool isFirstRun, bool isRapidOnboarding = false)
        {
            var country = region.Countries.FirstOrDefault();
            var result = await NavService.DisplaySelectLanguagePage(country, !isRapidOnboarding, !isFirstRun);
            await NavService.PopModalAsync(false);
            // On Back, the region flow runs again and sets the locale itself.
            if (result.IsBack)
            {
                await DoSelectRegionFlow(isFirstRun);
                return;
            }

            var language = result.Language;
            RegionMgr.SetLocaleInfo(region.Name, language.Id);
        }

        private static async Task LoadConfiguration()
        {
            await NavService.PresentLoadingPage();

            // The location refresh is called without await once the loading page has been
            // presented.
            LocationManager.RefreshLocation();
        }

        private static async Task AskPermissions()
        {
            // A fresh source is created on each call, so RapidSignUp waits on the prompts from
            // this run only.
            _askPermissionTaskSource = new TaskCompletionSource<bool>();

            await AskPushNotificationsPermission();
            await AskLocationPermission();

            // Completed only after both prompts and their pops have returned.
            _askPermissionTaskSource.TrySetResult(true);
        }

        private static async Task<User> SignUp(User user, bool isUseLocalAuthentication, IDictionary<string, string> utmData, bool isRapid)
        {

            try
            {
                // The account is registered first. The login then uses the email and password of
                // the user object returned by RegisterUser.
                user = await UserMgr.RegisterUser(user);
                AnalyticsTracker.TrackSignUp();

                user = await UserMgr.Login(user.Email, user.Password);
                // When the login returns null, the loyalty and coupon steps and the
                // local-authentication setting are skipped, and null is returned.
                var isUserLoggedIn = user != null;

                if (isUserLoggedIn)
                {
                    var loyaltyData = await LoyaltyMgr.GetLoyaltyData(true);

                    var isLoyaltyUser = loyaltyData != null;
                    // Coupons go only to users with loyalty data. Rapid sign-up gets RO coupons
                    // from the link data, and any other sign-up gets the standard sign-up coupons.
                    if (isLoyaltyUser)
                    {
                        if (isRapid)
                        {
                            await InjectROCouponsIfQualified(utmData);
                        }
                        else
                        {
                            await OffersMgr.InjectSignupCoupons();
                        }
                    }

                    PrefsService.SetUseLocalAuthentication(isUseLocalAuthentication);
                }

                return user;
            }
            catch (WebException webEx)
            {
                await App.HandleWebException(webEx);
            }
            catch (OcapiApiException apiException) when (apiException.AccountExists)
            {
                await App.HandleExceptionAsync(LocalizationService.GetText("AccountExistMessage"), apiException);
            }
            catch (Exception ex)
            {
                await App.HandleExceptionAsync(LocalizationService.GetText("AuthenticationFailed"), ex);
            }

            return null;
        }

        private static async Task<User> RapidSignUp(User user, bool isUseLocalAuthentication, IDictionary<string, string> data)
        {
            // The calling modal is popped before sign-up so that the permission prompts can be
            // presented.
            await NavService.PopModalAsync();

            if (_isFirstRun)
            {
                // Not awaited, so the permission prompts run while SignUp proceeds. The task
                // source awaited below makes this method finish only after both are done.
                AskPermissions();
            }

            user = await SignUp(user, isUseLocalAuthentication, data, true);

            if (_isFirstRun)
            {
                await _askPermissionTaskSource.Task;
            }

            return user;
        }

        private static async Task ShopNow()
        {
            await NavService.PresentGenderPage();
            await PopModalAsync();
        }

        private static async Task PopModalAsync()
        {
            await NavService.PopModalAsync(false);
        }

        private static async Task<User> DoLoginFlowInternal(PreLogInPageResult loginResult, bool isRapid)
        {
            var email = loginResult.Email;
            // A null email means the pre-login page was cancelled.
            if (email == null)
            {
                return null;
            }

            Registered data = await UserMgr.IsEcomUser(email);
            if (data.IsRegistered)
            {
                // A registered legacy account that has not been migrated starts migration and
                // returns null without logging in. Other registered accounts go to the login page.
                if (data.IsLegacy)
                {
                    if (!data.IsMigrated)
                    {
                        await UserMgr.MigrateAccount(email);
                        await NavService.PopModalAsync();
                        return null;
                    }
                }
                return await DoLoginFlowExisting(email, isRapid);
            }

            // An email that is not registered leads to the prompt-and-retry path.
            return await DoLoginFlowGL(email, isRapid, loginResult);
        }

        private static async Task<User> DoLoginFlowGL(string email, bool isRapid, PreLogInPageResult loginResult)
        {
            loginResult.ViewModel.IsBusy = false;
            // In rapid mode the user may create an account instead, which pops this page and runs
            // rapid sign-up. In normal mode an invalid-email alert is shown without awaiting it.
            if (isRapid)
            {
                var result = await AlertService.DisplayConfirmationAsync(
                                LocalizationService.GetText("WeDoNotHave"),
                                LocalizationService.GetText("EmailNotFound"),
                                LocalizationService.GetText("CreateNew"),
                                LocalizationService.GetText("Cancel"));

                if (result)
                {
                    await PopModalAsync();
                    return await DoSignUpFlow(isRapid);
                }
            }
            else
            {
                AlertService.DisplayAlert(LocalizationService.GetText("InvalidEmailMessage"));
            }

            // After reset, the flow waits for the next email entered on the same page and runs the
            // decision again. It repeats until a registered email, a cancel or a rapid sign-up
            // ends it.
            loginResult.ViewModel.Reset();
            loginResult = await loginResult.ViewModel.EntryTask;
            return await DoLoginFlowInternal(loginResult, isRapid);
        }

        private static async Task<User> DoLoginFlowExisting(string email, bool isRapid)
        {
            // The pre-login page is popped before the login page, which is prefilled with the
            // email.
            await NavService.PopModalAsync(false);

            var user = await NavService.PresentLogInPage(isRapid, email);
            if (user != null)
            {
                // After a successful rapid login, RO coupons are injected using the link data. Any
                // successful login is tracked.
                if (isRapid)
                {
                    var data = isRapid ? LinkService.LinkData : new Dictionary<string, string>();
                    await InjectROCouponsIfQualified(data);
                }

                AnalyticsTracker.TrackLogIn();
            }

            return user;
        }

        private static async Task LogoutUser()
        {
            // Logout runs only for a logged-in user, but the user cache is cleared in every case.
            if (await UserMgr.IsLoggedIn())
            {
                await UserMgr.Logout();
            }

            await UserMgr.ClearUserCache();
        }

        private static async Task ScanCode()
        {
            await NavService.PresentScanCodePage();
        }

        #endregion
    }
}
