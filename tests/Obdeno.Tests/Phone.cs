using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Obdeno.Tests
{
    /// <summary>
    /// A phone with the app installed and its servers: the server stand-in runs in this process,
    /// and the remote-config table in the app's data folder points the app's base URLs at it.
    /// Each Start runs the app in its own process through MainActivity on the Android stand-in,
    /// types the script on its text screen and returns what the screen showed.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static readonly string Root = TestServer.Root;
        private readonly TestServer _server = new TestServer();

        public string DataFolder { get; } = Directory.CreateTempSubdirectory("obdeno-phone-").FullName;

        public string ServerUrl => _server.Url;

        public Phone()
        {
            var appFolder = Directory.CreateDirectory(Path.Combine(DataFolder, "ObdenoDroid")).FullName;
            File.WriteAllText(Path.Combine(appFolder, "remote-config.json"), new JObject { ["static_values"] = _server.StaticValues() }.ToString());
        }

        /// <summary>
        /// Starts the app (with a launch link if given), types the script and quits; fails when
        /// the app crashes.
        /// </summary>
        public string Start(string script, string link = null)
        {
            var configuration = AppContext.BaseDirectory.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root
            };
            start.ArgumentList.Add(Path.Combine(Root, "003_ObdenoDroid", "bin", configuration, "net10.0", "ObdenoDroid.dll"));
            if (link != null)
            {
                start.ArgumentList.Add("--link");
                start.ArgumentList.Add(link);
            }
            start.Environment["XDG_DATA_HOME"] = DataFolder;

            using var app = Process.Start(start);
            var error = app.StandardError.ReadToEndAsync();
            app.StandardInput.Write(script.Replace("; ", "\n") + "\nquit\n");
            app.StandardInput.Close();
            var screen = app.StandardOutput.ReadToEndAsync();
            if (!app.WaitForExit(180_000))
            {
                app.Kill(true);
                throw new TimeoutException("The app did not quit:\n" + screen.Result);
            }
            if (app.ExitCode != 0)
                throw new Exception($"The app crashed:\n{screen.Result}\n{error.Result}");
            return screen.Result;
        }

        /// <summary>
        /// The screen after the last command of the script.
        /// </summary>
        public static string LastScreen(string output)
        {
            var screens = output.Split("\n----\n");
            return screens.Length > 1 ? screens[screens.Length - 2] : output;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
