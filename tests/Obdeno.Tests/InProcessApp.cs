using System;
using System.IO;
using Akavache;
using Android.DeviceServices;
using Obdeno.Droid;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The app's own classes in this test process, joined as MainActivity joins them (Forms, the
    /// device services through BrandContainer, the staging context, the App) and configured as
    /// the loading page configures them, against the server stand-in; the app's screens are not
    /// started. One per test run: tests that use it belong to the InProcessApp collection.
    /// </summary>
    public sealed class InProcessApp : IDisposable
    {
        public const string Collection = "in-process app";

        private readonly TestServer _server = new TestServer();
        private readonly string _dataFolder = Directory.CreateTempSubdirectory("obdeno-in-process-").FullName;

        public InProcessApp()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataFolder);
            FirebaseRemoteConfig.Values["static_values"] = _server.StaticValues().ToString();

            new Activity().Create();
            Registrations.Start(BrandStrings.AppName);

            AppContainer.Resolve<DefaultsManager>().Initialize().GetAwaiter().GetResult();
            AppContainer.Resolve<IRemoteConfig>().FetchAndActivate().GetAwaiter().GetResult();
            AppContainer.Resolve<RegionManager>().Load();
            StaticConfigurationManager.Initialize();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private sealed class Activity : MainActivity
        {
            public void Create() => OnCreate(null);
        }
    }

    [CollectionDefinition(InProcessApp.Collection)]
    public class InProcessAppCollection : ICollectionFixture<InProcessApp>
    {
    }
}
