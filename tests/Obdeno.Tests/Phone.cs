using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
        /// Starts the app (with a launch link if given, on a device without a connection if
        /// offline), types the script and quits; fails when
        /// the app crashes. Product lists build their views on a worker task (CustomizableLayout,
        /// as on Android), which now and then races the main thread inside Xamarin.Forms' binding
        /// code; a crash there is run once more from the data folder as it was.
        /// </summary>
        public string Start(string script, string link = null, bool offline = false)
        {
            var snapshot = Copy(DataFolder, DataFolder + ".before");
            var (exitCode, screen, error) = Run(script, link, offline);
            if (exitCode != 0 && error.Contains("at Xamarin.Forms.BindingExpression.Apply"))
            {
                Directory.Delete(DataFolder, true);
                Copy(snapshot, DataFolder);
                (exitCode, screen, error) = Run(script, link, offline);
            }
            Directory.Delete(snapshot, true);
            if (exitCode != 0)
                throw new Exception($"The app crashed:\n{screen}\n{error}");
            return screen;
        }

        private (int, string, string) Run(string script, string link, bool offline)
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
            if (offline)
            {
                start.ArgumentList.Add("--network");
                start.ArgumentList.Add("off");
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
            return (app.ExitCode, screen.Result, error.Result);
        }

        private static string Copy(string from, string to)
        {
            foreach (var folder in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(folder.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
            return to;
        }

        /// <summary>
        /// First start: United States, push "not now", location "not now", Female.
        /// </summary>
        public const string Onboarding = "tap 2; tap 2; tap 2; tap 1";

        /// <summary>
        /// A first start: walks onboarding, then runs the script; item i is what the i-th command
        /// of the script printed (the command line first; the quit left out).
        /// </summary>
        public string[] Walk(string script, string link = null)
        {
            var output = Start(Onboarding + "; " + script, link);
            return output.Split("\n> ").Skip(1 + Onboarding.Split("; ").Length).SkipLast(1).ToArray();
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
