/*
 * An Image that sizes its parent Layout from BaseUrl and PixelWidth. Changing either property
 * zeroes the parent's height and starts a lookup. While ImageCache.GetImageHeight runs, the parent
 * shows PlaceholderHeight. The parent then takes the returned height, or a negative result
 * switches Source to PlaceholderImage. Last, a URI source gets a one-hour cache validity.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    public class CachedImage : Image
    {
        /// <summary>
        /// Resolved from AppContainer on every access; no instance is kept on the control.
        /// </summary>
        private ImageCache ImageCache
        {
            get
            {
                return AppContainer.Resolve<ImageCache>();
            }
        }

        /// <summary>
        /// Both BaseUrl and PixelWidth share OnPropertyChanged, so setting the two in turn runs the
        /// sizing sequence twice.
        /// </summary>
        public static readonly BindableProperty BaseUrlProperty =
            BindableProperty.Create(
                propertyName: "BaseUrl",
                returnType: typeof(string),
                declaringType: typeof(CachedImage),
                defaultValue: default(string),
                propertyChanged: OnPropertyChanged);
        public string BaseUrl
        {
            get { return (string)GetValue(BaseUrlProperty); }
            set { SetValue(BaseUrlProperty, value); }
        }

        public static readonly BindableProperty PixelWidthProperty =
            BindableProperty.Create(
                propertyName: "PixelWidth",
                returnType: typeof(int),
                declaringType: typeof(CachedImage),
                defaultValue: 0,
                propertyChanged: OnPropertyChanged);
        public int PixelWidth
        {
            get { return (int)GetValue(PixelWidthProperty); }
            set { SetValue(PixelWidthProperty, value); }
        }

        /// <summary>
        /// Created with no change callback, so a new value is only read on the next BaseUrl or
        /// PixelWidth change.
        /// </summary>
        public static readonly BindableProperty PlaceholderHeightProperty =
            BindableProperty.CreateAttached(
                propertyName: "PlaceholderHeight",
                returnType: typeof(double),
                declaringType: typeof(CachedImage),
                defaultValue: (double)0);
        public double PlaceholderHeight
        {
            get { return (double)GetValue(PlaceholderHeightProperty); }
            set { SetValue(PlaceholderHeightProperty, value); }
        }

        public static readonly BindableProperty LoadingCompleteCommandProperty =
            BindableProperty.Create(
                propertyName: "LoadingCompleteCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(CachedImage),
                defaultValue: default(ICommand));
        public ICommand LoadingCompleteCommand
        {
            get { return (ICommand)GetValue(LoadingCompleteCommandProperty); }
            set { SetValue(LoadingCompleteCommandProperty, value); }
        }

        public static readonly BindableProperty PlaceholderImageProperty =
            BindableProperty.Create(
                propertyName: "PlaceholderImage",
                returnType: typeof(string),
                declaringType: typeof(CachedImage),
                defaultValue: default(string));
        public string PlaceholderImage
        {
            get { return (string)GetValue(PlaceholderImageProperty); }
            set { SetValue(PlaceholderImageProperty, value); }
        }

        /// <summary>
        /// async void, so OnPropertyChanged returns before the height lookup completes.
        /// </summary>
        async void SetSource()
        {
            // PixelWidth defaults to 0, so nothing runs until both properties are set, and the
            // parent keeps the height of 0 from OnPropertyChanged.
            if (BaseUrl == null || PixelWidth <= 0)
            {
                return;
            }

            await SetImageHeight();
        }

        async Task SetImageHeight()
        {
            var parent = Parent as Layout;
            if (parent != null)
            {
                // Shown while the await below is pending.
                parent.HeightRequest = PlaceholderHeight;
                var ratio = await ImageCache.GetImageHeight(BaseUrl, PixelWidth);
                // Zero passes this check, so a returned 0 collapses the parent.
                if (ratio >= 0)
                {
                    parent.HeightRequest = ratio;
                    parent.MinimumHeightRequest = ratio;
                }
                else
                {
                    // The string converts implicitly to an ImageSource.
                    Source = PlaceholderImage;
                }
            }

            // Runs even when the parent is not a Layout, so a source that is already set still
            // gets its cache validity.
            var uriSource = Source as UriImageSource;
            if (uriSource != null)
            {
                // One hour.
                uriSource.CacheValidity = new TimeSpan(1, 0, 0);
            }
        }

        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CachedImage;
            if (control != null)
            {
                var parent = control.Parent as Layout;
                if (parent != null)
                {
                    // Clears the previous height before the new lookup sets it again.
                    parent.HeightRequest = 0;
                }

                control.SetSource();
            }
        }

        /// <summary>
        /// False for both null and empty PlaceholderImage.
        /// </summary>
        public bool HasPlaceholder()
        {
            return !string.IsNullOrEmpty(PlaceholderImage);
        }
    }
}
