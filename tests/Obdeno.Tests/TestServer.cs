using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Server;

namespace Obdeno.Tests
{
    /// <summary>
    /// The server stand-in in this process on a free loopback port, with fresh seeded state, and
    /// the app's static config values pointed at it (as remote config would serve them).
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly WebApplication _server;

        public string Url { get; }

        public TestServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            _server = ServerApp.Create(Array.Empty<string>());
            _server.Urls.Add(Url);
            _server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The bundled defaults' static values with every base URL on this server.
        /// </summary>
        public JArray StaticValues()
        {
            var defaults = JObject.Parse(File.ReadAllText(Path.Combine(Root, "ObdenoDroid", "Assets", "ConfigDefaultsFactory.json")));
            return JArray.Parse(defaults["StaticValues"].ToString().Replace("http://127.0.0.1:5080", Url));
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
        }

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Obdeno.sln")))
                folder = folder.Parent;
            return folder.FullName;
        }
    }
}
