using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// A shop banner (shop_tiles) as a Home tile: its image and name, half or full width
    /// (BannerDto.Tile "Span" gives full width). Tapping it reports the banner to analytics and
    /// opens its deep link.
    /// </summary>
    public class SectionTileViewModel : ViewModelBase
    {
        private readonly BannerDto _banner;

        private DeepLinkService DeepLinkService => AppContainer.Resolve<DeepLinkService>();

        public SectionTileViewModel(BannerDto banner)
        {
            _banner = banner;
            Span = Enum.TryParse(banner.Tile, true, out TileSpan span) ? span : TileSpan.Single;
            TappedCommand = new Command(Tapped);
        }

        public TileSpan Span { get; set; }

        public string ImageUrl => _banner.ImageUrl;

        public string Title => _banner.Name;

        public ICommand TappedCommand { get; }

        private async void Tapped()
        {
            try
            {
                AnalyticsTracker.TrackBannerTapped(new BannerItem { Name = _banner.Name });
                await DeepLinkService.Handle(_banner.Link);
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
