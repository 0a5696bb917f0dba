/*
 * Runs the Xamarin.Forms app's lifecycle and startup. The constructor sets global JSON settings,
 * builds the root navigation page and starts the deep link service. OnStart runs the startup flow,
 * then OnAppLoaded, which either shows the forced-update page or runs InitializeApp. InitializeApp
 * loads the user, notifications and location, then onboarding when needed, the tabbed page and the
 * bag, before it raises TabbedPageInitialized. OnSleep and OnResume pass lifecycle calls to the
 * visible page, and OnStop sets the flag that makes the next resume rerun the resume flow. Branch
 * session callbacks go to LinkService, and static helpers turn exceptions into alerts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using BranchXamarinSDK;
using Xamarin.Forms;
using Akavache;
using Newtonsoft.Json;

namespace Obdeno
{
	public partial class App : Application, IBranchSessionInterface
	{
		/// <summary>
		/// Holds one StableJsonConverter for each of ten numeric primitive types. The constructor
		/// installs these settings as JsonConvert's global default, so every JsonConvert call made
		/// without explicit settings uses these converters.
		/// </summary>
		private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> {
                new StableJsonConverter<decimal>(),
                new StableJsonConverter<int>(),
                new StableJsonConverter<long>(),
                new StableJsonConverter<double>(),
                new StableJsonConverter<float>(),
                new StableJsonConverter<byte>(),
                new StableJsonConverter<short>(),
                new StableJsonConverter<ushort>(),
                new StableJsonConverter<uint>(),
                new StableJsonConverter<ulong>()
            }
        };

		/// <summary>
		/// These properties resolve from AppContainer on each access and keep nothing.
		/// AppContainer.Create must therefore run before App is constructed, because the
		/// constructor already uses Screen and DeepLinkService.
		/// </summary>
		private IScreen Screen => AppContainer.Resolve<IScreen>();
		private UserManager UserManager => AppContainer.Resolve<UserManager>();
		private ILocalCache LocalCache => AppContainer.Resolve<ILocalCache>();
		public static IAlertService AlertService => AppContainer.Resolve<IAlertService>();
		private ILinkService LinkService => AppContainer.Resolve<ILinkService>();
		private BagManager BagMgr => AppContainer.Resolve<BagManager>();
		private DeepLinkService DeepLinkService => AppContainer.Resolve<DeepLinkService>();
		private WishlistManager WishlistMgr => AppContainer.Resolve<WishlistManager>();
		private INavigationService NavService => AppContainer.Resolve<INavigationService>();
		public IDialogService DialogService => AppContainer.Resolve<IDialogService>();
		/// <summary>
		/// OnStop sets this to true, and OnResume reads it and then clears it.
		/// </summary>
		public static bool IsAppStopped { get; private set; }

		public static App CurrentApp => (App)Current;
		public static bool IsTabbedPageInitialized {get; set;} = false;

		public App (double deviceWidth, double deviceHeight, double density)
		{
			VisualDesign.Initialize (deviceWidth, deviceHeight, density);
			InitializeComponent ();
			JsonConvert.DefaultSettings = () => JsonSerializerSettings;
			// RootPage is shared static state, and DoAppLifeCycleStep falls back to it when no
			// modal or tabbed page is showing.
			PageFlowManager.RootPage = new NavigationPage();
			MainPage = new MainPage
			{
				Content = PageFlowManager.RootPage,
			};
			// The flag is static, so a new App instance resets it until InitializeApp sets it
			// again.
			IsTabbedPageInitialized = false;
			// The status bar is shown again only at the end of InitializeApp, so it stays hidden
			// when a forced update ends OnAppLoaded early.
			Screen.HideStatusBar ();
			InitializeDeepLinkService ();
		}

		public static event EventHandler TabbedPageInitialized;
		public static event EventHandler OnDisappear;
		public event EventHandler OnAppear;

		void InitializeDeepLinkService()
		{
			DeepLinkService.Initialize ();
		}

		/// <summary>
		/// When an update is forced, InitializeApp never runs. The tabbed page is then never
		/// created and IsTabbedPageInitialized stays false.
		/// </summary>
		protected internal async Task OnAppLoaded()
		{
			if (StaticConfigurationManager.MustForceAppUpdate())
			{
				await DialogService.DisplayForceAppUpdatePage ();
				return;
			}

			await InitializeApp ();
		}

		protected override async void OnStart ()
		{
			// OnStart is async void, so this catch is the only place its exceptions are handled;
			// any failure in the startup chain ends in a localized alert.
			try
			{
				Logging.Log("============== OnStart =================");

				SubscribeToLocationPermissionChanged ();

				AppCenterEventTracker.Initialize ();

				Registrations.Start(BrandStrings.AppName);

				Logging.Log("Initiating Startup Flow");

				// The startup flow must finish before OnAppLoaded decides between the forced
				// update and InitializeApp.
				await PageFlowManager.DoStartupFlow();

				await OnAppLoaded();
			} catch (Exception e)
			{
				HandleLocalizedException("UnableToLoadPageContent", e);
			}
		}

		private void SubscribeToLocationPermissionChanged()
		{
			try
			{
				MessagingCenter.Subscribe<Xamarin.Forms.Application, PermissionStatusPref>(Xamarin.Forms.Application.Current, Messages.LOCATION_PERMISSION_CHANGED, (app, permissionStatus) =>
				{
					LocationManager.OnLocationPermissionChanged(permissionStatus);
				});
			}
			catch (Exception e)
			{
				Logging.LogError("Error subscrining to location permission changed ", e);
			}
		}

		/// <summary>
		/// InitializeApp awaits it before the tabbed page is announced, so the deep links queued
		/// until then find the bag loaded. Only the InvalidAccessTokenException type leads to
		/// legacy-user handling.
		/// </summary>
		private async Task InitializeBag()
		{
			try
			{
				await BagMgr.InitializeBag();
			}
			catch (OcapiApiException exception)
			{
				// Legacy-user handling is chosen by comparing the exception type name as a string;
				// any other value is only logged.
				if (exception.ExceptionType == "InvalidAccessTokenException")
				{
					Logging.LogError("Invalid Token Error", exception);
					try
					{
						await HandleLegacyUser();
					}
					catch (Exception e)
					{
						Logging.LogError("Error handling legacy user on startup", e);
					}
				}
				else
				{
					Logging.LogError("Error initializing bag on startup", exception);
				}
			}
			catch (Exception e)
			{
				Logging.LogError("Error initializing bag on startup", e);
			}
		}

		private async Task HandleLegacyUser()
		{
			User user = await UserManager.GetUser (false);
			string email = user?.Email;

			// When there is no user or no email, nothing happens.
			if (email != null)
			{
				// The user cache is cleared before the registration status is queried.
				await UserManager.ClearUserCache();
				Registered registeredUser = await UserManager.IsEcomUser(email);

				// The outcome depends on the registration status: a registered non-legacy user
				// needs no action; a legacy user who is not migrated gets migrated; a migrated
				// legacy user is told to log in with a new password; an unregistered user is told
				// to sign up.
				if (registeredUser.IsRegistered)
				{
					if (registeredUser.IsLegacy)
					{
						if (!registeredUser.IsMigrated)
						{
							await UserManager.MigrateAccount(email);
						}
						else
						{
							await AlertService.DisplayAlertAsync(LocalizationService.GetText ("PleaseLogInWithYourNewPassword"), null);
						}
					}
				}
				else
				{
					await AlertService.DisplayAlertAsync(LocalizationService.GetText ("PleaseSignUpForANewAccount"), null);
				}
			}
		}

		protected override void OnSleep ()
		{
			// Each async lambda becomes an Action, so DoAppLifeCycleStep does not await it; the
			// disappeared step can start before the disappearing step finishes.
			DoAppLifeCycleStep(async page => await page.OnDisappearing());
			DoAppLifeCycleStep(async page => await page.OnDisappeared());
			OnDisappear?.Invoke(this, null);
		}

		protected override async void OnResume ()
		{
			Logging.Log ("================================ OnResume ===================================");

			// Only a resume that follows OnStop refreshes the location and reruns the resume flow;
			// a plain sleep followed by a resume skips both.
			if (IsAppStopped)
			{
				LocationManager.RefreshLocation ();
				await PageFlowManager.DoResumeFlow();
			}

			IsAppStopped = false;

			DoAppLifeCycleStep(async page => await page.OnAppearing());
			DoAppLifeCycleStep(async page => await page.OnAppeared());
			OnAppear?.Invoke(this, null);

			InboxMessagingCenter.RefreshMessages();
		}

		public static void HandleException(string message, Exception exception)
		{
			// With a null exception the alert is shown and nothing is logged.
			if (exception != null)
			{
				Logging.LogError(message, exception);
			}
			AlertService.DisplayAlert(message, null);
		}

		public static async Task HandleExceptionAsync(string message, Exception exception)
		{
			if (exception != null)
			{
				Logging.LogError(message, exception);
			}

			await AlertService.DisplayAlertAsync(message, null);
		}

		public static void HandleLocalizedException(string resourceKey, Exception exception)
		{
			HandleException(LocalizationService.GetText (resourceKey), exception);
		}

		public static async Task HandleWebException(WebException webException)
		{
			// The checks run in order. No internet or a NetworkUnreachableException shows the
			// no-connection text. A status of UnknownError or ConnectFailure shows the
			// running-late text. Any other status, for example Timeout, is logged and shown as an
			// authentication failure.
			if (!Obdeno.Platform.IsInternetAvailable || webException is NetworkUnreachableException)
			{
				await AlertService.DisplayAlertAsync (LocalizationService.GetText ("NoInternetConnectionInstructions"), null);
			}
			else if (webException.Status == WebExceptionStatus.UnknownError || webException.Status == WebExceptionStatus.ConnectFailure)
			{
				await AlertService.DisplayAlertAsync (LocalizationService.GetText ("LooksLikeWeAreRunningFashionablyLate"), null);
			}
			else
			{
				await HandleExceptionAsync (LocalizationService.GetText ("AuthenticationFailed"), webException);
			}
		}

		private void DoAppLifeCycleStep(Action<NavigationPage> step)
		{
			// A modal on the root page comes first, then the tabbed page's current page, then the
			// root page itself. For example, a modal presented over the tabs receives the
			// lifecycle calls instead of the tabs.
			var page = PageFlowManager.RootPage?.CurrentModal ?? PageFlowManager.TabbedPage?.CurrentPage ?? PageFlowManager.RootPage;
			if (page != null)
			{
				step.Invoke(page);
			}
		}

		public void OnStop()
		{
			IsAppStopped = true;
			LocalCache.Shutdown ();
		}

		/// <summary>
		/// The Branch session callback logs each key and value of the session data, then passes the
		/// whole dictionary to LinkService.
		/// </summary>
		public void InitSessionComplete(Dictionary<string, object> data) {
			Logging.Log("InitSessionComplete called");
			foreach (KeyValuePair<string, object> pair in data)
				Logging.Log(string.Format("{0}: {1}", pair.Key, pair.Value));

			LinkService.HandleLink (data);
		}

		public void SessionRequestError(BranchError error) {
			// A null error is logged as "no error", and LinkService is told in both cases.
			Logging.Log("SessionRequestError called with error " + (error?.ErrorMessage ?? "no error"));
			LinkService.HandleError ();
		}

		private async Task InitializeApp()
		{
			// The no-connection page is presented, but initialization still continues past it.
			if (!Obdeno.Platform.IsInternetAvailable)
			{
				await NavService.PresentNoConnectionPage ();
			}
			User user = await UserManager.GetUser (false);
			Logging.Log("Initializing Notifications");
			await NotificationsManager.InitializePushNotification();
			Logging.Log("Initializing Location Service");
			await LocationManager.Initialize();

			// The gender comes from the user, and GetUserGender is called only when the user is
			// null. An Undefined gender runs the onboarding flow before the tabbed page is built.
			Gender gender = user?.Gender ?? await UserManager.GetUserGender ();
            if (gender == Gender.Undefined)
            {
                await PageFlowManager.ContinueOnboardingFlow();
                Logging.Log("Initializing Tabbed page");
                await PageFlowManager.InitializeTabbedPage();
            }
            else
            {
                Logging.Log("Initializing Tabbed page");
                await PageFlowManager.InitializeTabbedPage();
            }

			// The bag is loaded before the flag is set and the event is raised.
			await InitializeBag();

			// The flag lets code that subscribes after the event has fired see that the tabbed
			// page is ready.
			App.IsTabbedPageInitialized = true;

			App.TabbedPageInitialized?.Invoke(this, EventArgs.Empty);

			// The wishlist refresh and showing the status bar happen only after listeners have
			// been notified.
			await WishlistMgr.RefreshWishlist(false);
			Screen.ShowStatusBar();

		}
	}
}
