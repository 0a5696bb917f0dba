// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: sets the platform services Xamarin.Forms runs on.
using System;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init must run on the main thread (the host's looper) before any Xamarin.Forms element is made.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            var metrics = activity.Resources.DisplayMetrics;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.Info = new AndroidDeviceInfo(metrics);
            Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
            Ticker.SetDefault(new AndroidTicker(Looper.MainLooper));
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(Array.Empty<Type>());
            IsInitialized = true;
        }
    }
}
