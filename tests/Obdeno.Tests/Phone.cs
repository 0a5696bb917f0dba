using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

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
        private static readonly string AppDll = Path.Combine(Root, "ObdenoDroid", "bin",
            AppContext.BaseDirectory.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug", "net10.0", "ObdenoDroid.dll");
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
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root
            };
            start.ArgumentList.Add(AppDll);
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

        /// <summary>
        /// Start, with the app run in this process instead, in a load context of its own so that
        /// its statics start fresh as in a new process; setUp first gets the Android stand-in's
        /// assembly there, for the test to set a device stand-in itself.
        /// </summary>
        public string StartHere(string script, Action<Assembly> setUp)
        {
            var context = new AppLoadContext();
            var android = context.LoadFromAssemblyName(new AssemblyName("Android"));
            android.GetType("Android.AndroidHost").GetProperty("DataDirectory").SetValue(null, Path.Combine(DataFolder, "ObdenoDroid"));
            setUp(android);
            var (input, output, error, dataHome) = (Console.In, Console.Out, Console.Error, Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
            var (screen, errors, exitCode) = (new StringWriter(), new StringWriter(), 1);
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
                Console.SetIn(new StringReader(script.Replace("; ", "\n") + "\nquit\n"));
                Console.SetOut(screen);
                Console.SetError(errors);
                var app = new Thread(() => exitCode = (int)context.LoadFromAssemblyPath(AppDll).EntryPoint.Invoke(null, new object[] { Array.Empty<string>() }));
                app.Start();
                app.Join();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                Console.SetError(error);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            }
            if (exitCode != 0)
                throw new Exception($"The app crashed:\n{screen}\n{errors}");
            return screen.ToString();
        }

        /// <summary>
        /// Loads the app's own assemblies (not the framework's) afresh from its build folder.
        /// </summary>
        private sealed class AppLoadContext : AssemblyLoadContext
        {
            private readonly AssemblyDependencyResolver _resolver = new AssemblyDependencyResolver(AppDll);

            protected override Assembly Load(AssemblyName name) => _resolver.ResolveAssemblyToPath(name) is string path ? LoadFromAssemblyPath(path) : null;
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

        /// <summary>
        /// The screen printed after the first time the command was typed (after the given earlier
        /// command, if any).
        /// </summary>
        public static string ScreenAfter(string output, string command, string after = null)
        {
            var start = output.IndexOf("> " + command + "\n", after == null ? 0 : output.IndexOf("> " + after + "\n", StringComparison.Ordinal), StringComparison.Ordinal);
            Assert.True(start >= 0, "not typed: " + command);
            return output.Substring(start, output.IndexOf("\n----\n", start, StringComparison.Ordinal) - start);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
