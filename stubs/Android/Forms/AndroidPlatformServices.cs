// Stand-in for Xamarin.Forms.Platform.Android's AndroidPlatformServices: the main thread, timers, text sizes and measuring.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Main-thread work goes to the host's looper. Native sizes are estimated from the text and its
    /// font size (a character is about half the font size wide, a line 1.2 times its height), so
    /// layouts get plausible bounds without any drawing.
    /// </summary>
    internal class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Looper _looper;

        public AndroidPlatformServices(Looper looper)
        {
            _looper = looper;
        }

        public bool IsInvokeRequired => !_looper.IsCurrentThread;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reads the system's
        /// night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _looper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker(_looper);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        /// <summary>
        /// Only prints the address, whereas Xamarin.Forms starts an Android view intent so another
        /// app opens the link.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine($"[browser] {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _looper.PostDelayed(() =>
            {
                if (callback()) StartTimer(interval, callback);
            }, interval);
        }

        public void QuitApplication()
        {
            Console.WriteLine("[app] quit requested");
        }

        /// <summary>
        /// Sizes are estimated from the text rather than measured by a native renderer as in
        /// Xamarin.Forms; for example a Button "OK" at font size 14 is 2 × 7 + 32 = 46 wide, raised
        /// to 88, and 16.8 + 24 = 40.8 high, raised to 48.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    var wraps = label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap;
                    return MeasureText(label.FormattedText?.ToString() ?? label.Text, label.FontSize, wraps ? label.MaxLines : 1, 0, 0, widthConstraint);
                case Button button:
                    return MeasureText(button.Text, button.FontSize, 1, 16, 12, widthConstraint, 88, 48);
                case Entry entry:
                    return MeasureText(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, 1, 8, 12, widthConstraint, 0, 48);
                case Editor editor:
                    return MeasureText(string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text, editor.FontSize, -1, 8, 12, widthConstraint, 0, 48);
                case SearchBar searchBar:
                    return MeasureText(string.IsNullOrEmpty(searchBar.Text) ? searchBar.Placeholder : searchBar.Text, searchBar.FontSize, 1, 48, 12, widthConstraint, 0, 48);
                case Picker picker:
                    return MeasureText(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.Title, picker.FontSize, 1, 8, 12, widthConstraint, 0, 48);
                case DatePicker datePicker:
                    return MeasureText(datePicker.Date.ToString(datePicker.Format), datePicker.FontSize, 1, 8, 12, widthConstraint, 0, 48);
                // Switches, indicators, check boxes and images get fixed sizes here; an Image is
                // 48 by 48 whatever picture it shows, unlike the real renderer, which measures the
                // loaded bitmap.
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case ActivityIndicator _:
                case CheckBox _:
                case Image _:
                case ImageButton _:
                    return new SizeRequest(new Size(48, 48));
                case ProgressBar _:
                case Slider _:
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 200 : widthConstraint, 32));
                default:
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 40 : widthConstraint, double.IsInfinity(heightConstraint) ? 40 : heightConstraint));
            }
        }

        /// <summary>
        /// maxLines 1 keeps the text on one line (truncated to the width), a negative value wraps
        /// without limit.
        /// </summary>
        private static SizeRequest MeasureText(string text, double fontSize, int maxLines, double padX, double padY, double widthConstraint, double minWidth = 0, double minHeight = 0)
        {
            if (fontSize <= 0) fontSize = 14;
            var lines = (text ?? string.Empty).Split('\n');
            var textWidth = lines.Max(l => l.Length) * fontSize * 0.5;
            var available = widthConstraint - 2 * padX;
            var lineCount = 0;
            foreach (var line in lines)
            {
                var width = line.Length * fontSize * 0.5;
                lineCount += available > 0 && width > available ? (int)Math.Ceiling(width / available) : 1;
            }
            if (maxLines > 0) lineCount = Math.Min(lineCount, maxLines);
            if (available > 0) textWidth = Math.Min(textWidth, available);
            var size = new Size(Math.Max(minWidth, textWidth + 2 * padX), Math.Max(minHeight, lineCount * fontSize * 1.2 + 2 * padY));
            return new SizeRequest(size, new Size(Math.Min(size.Width, minWidth > 0 ? minWidth : fontSize), size.Height));
        }
    }
}
