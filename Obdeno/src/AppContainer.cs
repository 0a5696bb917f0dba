/*
 * Builds the Autofac container that App and other code use through the static Resolve method.
 * Create registers the shared managers, services, caches and API clients as singletons, then lets
 * a platform subclass add its own registrations. It then stores the built container in a static
 * field. Create must run before any Resolve call.
 */
using Application = Xamarin.Forms.Application;
using Autofac;

namespace Obdeno
{
    /// <summary>
    /// Abstract, so each platform supplies a subclass that implements RegisterPlatformDependencies.
    /// </summary>
    public abstract class AppContainer
    {
        /// <summary>
        /// Set only by Create and read by Resolve, so calling Create a second time replaces the
        /// container for all later resolves.
        /// </summary>
        private static IContainer container;

        public IContainer Create()
        {
            var builder = new ContainerBuilder();

            RegisterCommonDependencies(builder);
            // Platform registrations come after the common ones, and Autofac uses the last
            // registration of a service as its default, so a platform can override a common
            // service.
            RegisterPlatformDependencies(builder);

            container = builder.Build();

            return container;
        }

        /// <summary>
        /// Before Create has run, the static field is null and this throws a
        /// NullReferenceException; a type with no registration makes Autofac throw instead.
        /// </summary>
        public static T Resolve<T>() => container.Resolve<T>();

        /// <summary>
        /// Every registration is SingleInstance, so repeated resolves, such as App's properties,
        /// return the same object from this container. The managers, DeepLinkService and ImageCache
        /// are registered as themselves and are resolved by their class.
        /// </summary>
        protected virtual void RegisterCommonDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<UserManager>().SingleInstance();
            builder.RegisterType<BagManager>().SingleInstance();
            builder.RegisterType<WishlistManager>().SingleInstance();
            builder.RegisterType<RegionManager>().SingleInstance();
            builder.RegisterType<LoyaltyManager>().SingleInstance();
            builder.RegisterType<OffersManager>().SingleInstance();
            builder.RegisterType<BillingManager>().SingleInstance();
            builder.RegisterType<PaymentManager>().SingleInstance();
            builder.RegisterType<DefaultsManager>().SingleInstance();

            builder.RegisterType<LocalizationServiceConfig>().As<ILocalizationService>().SingleInstance();
            builder.RegisterType<AlertService>().As<IAlertService>().SingleInstance();
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            builder.RegisterType<ActionSheetServiceForms>().As<IActionSheetService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<DeepLinkService>().SingleInstance();
            builder.RegisterType<CheckoutNavigationService>().As<ICheckoutNavigationService>().SingleInstance();
            builder.RegisterType<PreferencesService>().As<IPreferencesService>().SingleInstance();
            builder.RegisterType<ShareService>().As<IShareService>().SingleInstance();
            builder.RegisterType<ImageCache>().As<ImageCache>().SingleInstance();
            builder.RegisterType<AkavacheLocalCache>().As<ILocalCache>().SingleInstance();
            builder.RegisterType<AkavacheSecureCache>().As<ISecureCache>().SingleInstance();
            builder.RegisterType<AkavacheUserCache>().As<IUserCache>().SingleInstance();
            builder.RegisterType<ConfigDefaultsProvider>().As<IConfigDefaultsProvider>().SingleInstance();
            builder.RegisterType<MobileApi>().As<IMobileApi>().SingleInstance();
            builder.RegisterType<BranchApi>().As<IBranchApi>().SingleInstance();
            builder.RegisterType<MobileExApi>().As<IMobileExApi>().SingleInstance();
            builder.RegisterType<OcapiDataApi>().As<IOcapiDataApi>().SingleInstance();
            builder.RegisterType<RecommendationApi>().As<IRecommendationApi>().SingleInstance();
            builder.RegisterType<HubBoxApi>().As<IHubBoxApi>().SingleInstance();
            builder.RegisterType<SmartyStreetsApi>().As<IAddressVerificationApi>().SingleInstance();
            builder.RegisterType<OcapiShopApi>().As<IOcapiShopApi>().SingleInstance();
            builder.RegisterType<OcapiExApi>().As<IOcapiExApi>().SingleInstance();
            builder.RegisterType<VideoResourceApi>().As<IVideoResourceApi>().SingleInstance();
            builder.RegisterType<FirebaseConfigurationProvider>().As<IConfigurationProvider>().SingleInstance();
            builder.RegisterType<AppCenterAnalytics>().As<IAppCenterAnalytics>().SingleInstance();
        }

        /// <summary>
        /// IScreen and ILinkService, which App resolves, are not registered in the common method,
        /// so the subclass has to register them here.
        /// </summary>
        protected abstract void RegisterPlatformDependencies(ContainerBuilder builder);
    }
}
