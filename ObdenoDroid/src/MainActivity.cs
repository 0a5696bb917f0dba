using Android.DeviceServices;
using Android.OS;
using Autofac;
using BranchXamarinSDK;
using MeldeNix.Common;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Obdeno.Droid
{
    /// <summary>
    /// The launcher activity: starts Xamarin.Forms, hands the device services to the brand
    /// container, builds it and loads the App. The base activity passes start, pause (sleep) and
    /// resume to the App; this adds the Branch session on every resume, App.OnStop on stop, and
    /// walks the app's own dialog, sheet and page stacks on the back key.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The intent whose link Branch was last given, so a plain resume does not hand over the
        /// same link again.
        /// </summary>
        private Android.Content.Intent _branchIntent;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            XCT.Init();

            Fonts.LIGHT_FONT = "sans-serif-light";
            Fonts.MEDIUM_FONT = "sans-serif-medium";
            Fonts.BOLD_FONT = "sans-serif-black";

            BrandContainer.PlatformRegistrations = RegisterPlatformDependencies;
            MeldeNixStagingContext.InjectDependencies();
            KlarnaPayService.KlarnaPayImp = new KlarnaPayments();
            Branch.GetInstance().Domains = AppContainer.Resolve<IBrandStrings>().BranchDomains;

            var metrics = Resources.DisplayMetrics;
            LoadApplication(new App(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density, metrics.Density));
        }

        protected override void OnResume()
        {
            base.OnResume();

            var intent = Intent;
            var link = intent == _branchIntent ? null : intent?.Data?.ToString();
            _branchIntent = intent;
            Branch.GetInstance().InitSession((App)Xamarin.Forms.Application.Current, link);
        }

        protected override void OnStop()
        {
            base.OnStop();
            ((App)Xamarin.Forms.Application.Current).OnStop();
        }

        /// <summary>
        /// Closes the top-most of: a dialog, an action sheet, a pushed page, a modal; with none
        /// open the app goes to the background.
        /// </summary>
        public override async void OnBackPressed()
        {
            var dialogService = AppContainer.Resolve<IDialogService>();
            if (await dialogService.CanDismissDialogAsync())
            {
                await dialogService.CancelDialogAsync();
                return;
            }

            var actionSheetService = AppContainer.Resolve<IActionSheetService>();
            if (await actionSheetService.CanDismissActionSheetAsync())
            {
                await actionSheetService.DismissActionSheetAsync();
                return;
            }

            var navigationService = AppContainer.Resolve<INavigationService>();
            if (await navigationService.CanPopPageAsync())
            {
                await navigationService.PopPageAsync();
                return;
            }

            if (await navigationService.CanPopModalAsync())
            {
                await navigationService.PopModalAsync();
                return;
            }

            base.OnBackPressed();
        }

        private static void RegisterPlatformDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<AndroidScreen>().As<IScreen>().SingleInstance();
            builder.RegisterType<AndroidInputModeManager>().As<IInputModeManager>().SingleInstance();
            builder.RegisterType<AndroidPlatform>().As<IPlatform>().SingleInstance();
            builder.RegisterType<AndroidLogging>().As<ILogging>().SingleInstance();
            builder.RegisterType<AndroidLocalAuthentication>().As<ILocalAuthentication>().SingleInstance();
            builder.RegisterType<AndroidBrowserService>().As<IBrowserService>().SingleInstance();
            builder.RegisterType<AndroidLocationServices>().As<ILocationServices>().SingleInstance();
            builder.RegisterType<AndroidBitmapConverter>().As<IBitmapConverter>().SingleInstance();
            builder.RegisterType<PushInboxService>().As<IMessagingService>().SingleInstance();
            builder.RegisterType<FirebaseRemoteConfig>().As<IRemoteConfig>().SingleInstance();
            builder.RegisterType<FirebaseAnalytics>().As<IFirebaseAnalytics>().SingleInstance();
            builder.RegisterType<GooglePayService>().As<INativePayService>().SingleInstance();
            builder.RegisterType<DroidPermissionsService>().As<IPermissionsService>().SingleInstance();
            builder.RegisterType<DroidBranchLinkService>().As<ILinkService>().SingleInstance();
        }
    }
}
