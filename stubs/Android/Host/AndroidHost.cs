// Part of the Android stand-in: plays Android for one activity, starting it, moving it through its lifecycle and showing its screen as text.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace Android
{
    /// <summary>
    /// Run creates the activity on the calling thread, which becomes the app's main thread, and
    /// reads commands from standard input until quit or end of input:
    ///   tap N | type N TEXT | back | scroll | show | pause | resume [URL] | push TITLE [URL] | location LAT LON | network on|off | quit
    /// (scroll moves every scroll view on screen down by its height, as a swipe up does; push
    /// delivers an inbox message with that title and content page to the messaging stand-in;
    /// location gives the device that position fix; network takes the device's connection down
    /// or brings it back).
    /// After each step it waits for the app to go idle, lays the page out at the screen size and
    /// prints what is visible, numbering what can be tapped or typed into.
    /// </summary>
    public static class AndroidHost
    {
        private const string Commands = "tap N | type N TEXT | back | scroll | show | pause | resume [URL] | push TITLE [URL] | location LAT LON | network on|off | quit";

        /// <summary>
        /// The screen: 1080 x 2280 pixels at density 2.625, i.e. about 411 x 869 dp.
        /// </summary>
        public static int WidthPixels { get; set; } = 1080;

        public static int HeightPixels { get; set; } = 2280;

        public static float Density { get; set; } = 2.625f;

        public static double WidthDp => WidthPixels / Density;

        public static double HeightDp => HeightPixels / Density;

        /// <summary>
        /// The app's private data folder.
        /// </summary>
        public static string DataDirectory { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "app");

        /// <summary>
        /// The app counts as idle once nothing has been posted to the main thread for this long and
        /// no HTTP request is in flight; BusyCap bounds the wait.
        /// </summary>
        public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(600);

        public static TimeSpan BusyCap { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// How long the network command lets the app run before the screen is shown.
        /// </summary>
        public static TimeSpan NetworkCheckWait { get; set; } = TimeSpan.FromSeconds(2.5);

        /// <summary>
        /// Arguments: --link URL opens the app with that link as the intent's data; --network off
        /// starts it on a device without a connection. Returns 0 after quit or end of input, 1 when
        /// the app crashed.
        /// </summary>
        public static int Run<TActivity>(string[] args) where TActivity : Activity, new()
        {
            var previousContext = SynchronizationContext.Current;
            var looper = Looper.Prepare();
            var popups = new FormsPopups();
            var screen = new TextScreen();
            HttpActivity.Start();
            popups.Subscribe();
            try
            {
                var link = args.SkipWhile(a => a != "--link").Skip(1).FirstOrDefault();
                DeviceServices.AndroidPlatform.InternetAvailable = args.SkipWhile(a => a != "--network").Skip(1).FirstOrDefault() != "off";
                TActivity activity = null;
                looper.Run(() =>
                {
                    activity = new TActivity { Intent = new Intent { Data = link == null ? null : Net.Uri.Parse(link) } };
                    activity.PerformCreate(null);
                    FormsRenderer.Attach(Application.Current);
                    activity.PerformStart();
                });
                if (looper.Crash == null)
                {
                    // The looper runs what start posted before the resume, as the Branch SDK's
                    // answer comes after the app has started.
                    Settle(looper);
                    looper.Run(activity.PerformResume);
                    Show(looper, screen, popups, activity);
                }

                string line;
                while (looper.Crash == null && (line = Console.In.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    Console.WriteLine("> " + line);
                    if (line == "quit") break;
                    if (Execute(line, looper, screen, popups, activity)) Show(looper, screen, popups, activity);
                }

                // Leaving the app stops it the way Android does.
                looper.Run(() =>
                {
                    activity?.PerformPause();
                    activity?.PerformStop();
                });
                Settle(looper);
                if (looper.Crash != null)
                {
                    Console.Out.Flush();
                    Console.Error.WriteLine("FATAL EXCEPTION: main");
                    Console.Error.WriteLine(looper.Crash.SourceException);
                    Console.WriteLine("(the app crashed)");
                    return 1;
                }
                return 0;
            }
            finally
            {
                popups.Unsubscribe();
                SynchronizationContext.SetSynchronizationContext(previousContext);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Runs one command; false when nothing changed and the screen need not be printed again.
        /// </summary>
        private static bool Execute(string line, Looper looper, TextScreen screen, FormsPopups popups, Activity activity)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var inForeground = activity.State == ActivityState.Resumed;
            switch (parts[0])
            {
                case "show":
                    return true;
                case "tap":
                case "type":
                    if (!inForeground)
                    {
                        Console.WriteLine("(the app is in the background; resume brings it back)");
                        return false;
                    }
                    if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > screen.Targets.Count)
                    {
                        Console.WriteLine($"(no [{(parts.Length > 1 ? parts[1] : "?")}] on the screen)");
                        return false;
                    }
                    var target = screen.Targets[number - 1];
                    if (!target.Enabled)
                    {
                        Console.WriteLine($"([{number}] is disabled)");
                        return false;
                    }
                    if (parts[0] == "tap" && target.Tap == null)
                    {
                        Console.WriteLine($"([{number}] takes text: type {number} TEXT)");
                        return false;
                    }
                    if (parts[0] == "type" && target.Type == null)
                    {
                        Console.WriteLine($"([{number}] takes no text: tap {number})");
                        return false;
                    }
                    var text = parts.Length > 2 ? parts[2] : string.Empty;
                    looper.Run(() =>
                    {
                        try
                        {
                            if (parts[0] == "tap") target.Tap();
                            else target.Type(text);
                        }
                        catch (InputRejectedException e)
                        {
                            Console.WriteLine($"({e.Message})");
                        }
                    });
                    return true;
                case "back":
                    if (!inForeground)
                    {
                        Console.WriteLine("(the app is in the background; resume brings it back)");
                        return false;
                    }
                    looper.Run(() =>
                    {
                        if (popups.Top != null) popups.CancelTop();
                        else activity.OnBackPressed();
                    });
                    return true;
                case "scroll":
                    if (!inForeground)
                    {
                        Console.WriteLine("(the app is in the background; resume brings it back)");
                        return false;
                    }
                    looper.Run(() =>
                    {
                        foreach (var scrollView in screen.ScrollViews)
                            FormsRenderer.ScrollTo(scrollView, scrollView.ScrollX, scrollView.ScrollY + scrollView.Height);
                    });
                    return true;
                case "pause":
                    looper.Run(activity.PerformPause);
                    return true;
                case "resume":
                    looper.Run(() =>
                    {
                        if (parts.Length > 1)
                        {
                            // A link opening the running app: it pauses, gets the new intent, and resumes.
                            activity.PerformPause();
                            activity.Intent = new Intent { Data = Net.Uri.Parse(line.Substring(line.IndexOf(' ') + 1).Trim()) };
                        }
                        if (activity.State == ActivityState.Stopped) activity.PerformStart();
                    });
                    Settle(looper);
                    looper.Run(activity.PerformResume);
                    return true;
                case "push":
                    // A message from the push server reaching the device's inbox.
                    var message = line.Substring(4).Trim();
                    var url = message.Substring(message.LastIndexOf(' ') + 1);
                    url = url.Contains("://") ? url : null;
                    var title = url == null ? message : message.Substring(0, message.Length - url.Length).Trim();
                    looper.Run(() => DeviceServices.PushInboxService.Deliver(new Obdeno.Message { Id = Guid.NewGuid().ToString("N"), Title = title, ContentUrl = url, IsUnread = true, SentDate = DateTime.Now }));
                    return true;
                case "location" when parts.Length == 3 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                                     && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude):
                    // A position fix reaching the device, as a GPS or `geo fix` gives it.
                    DeviceServices.AndroidLocationServices.CurrentLocation = new Obdeno.Location { Latitude = latitude, Longitude = longitude };
                    return false;
                case "network" when parts.Length == 2 && (parts[1] == "on" || parts[1] == "off"):
                    // The connection going down or coming back, as airplane mode does; the wait lets
                    // an app that checks it every few seconds notice.
                    DeviceServices.AndroidPlatform.InternetAvailable = parts[1] == "on";
                    looper.PumpUntilIdle(NetworkCheckWait, BusyCap, () => HttpActivity.Busy);
                    return true;
                default:
                    Console.WriteLine("(commands: " + Commands + ")");
                    return false;
            }
        }

        private static void Settle(Looper looper)
        {
            if (!looper.PumpUntilIdle(QuietPeriod, BusyCap, () => HttpActivity.Busy))
                Console.WriteLine($"(still busy after {BusyCap.TotalSeconds:0} s)");
        }

        private static void Show(Looper looper, TextScreen screen, FormsPopups popups, Activity activity)
        {
            Settle(looper);
            if (looper.Crash != null) return;
            if (activity.State == ActivityState.Stopped)
            {
                Console.WriteLine("(the app is in the background)");
                return;
            }
            string text = null;
            looper.Run(() =>
            {
                FormsRenderer.LayOut();
                text = screen.Render(Application.Current?.MainPage, popups.Top);
            });
            Console.Write(text);
            Console.WriteLine("----");
            Console.Out.Flush();
        }
    }
}
