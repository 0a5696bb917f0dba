/*
 * Builds the Shop home page in code: a navigation bar with search and scan buttons above a
 * scrolling FlowLayout of banner tiles. LoadTiles filters the configured banners to the current
 * region and language and replaces the layout's source. It runs once at construction and again on
 * each LANGUAGE_CHANGED message. The button actions go through Open, which reports any failure as
 * a localized error instead of letting it escape the async void handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// First page of the Shop tab: the shop banners (shop_tiles) of the current region and
    /// language, ordered by Position, as tiles in a FlowLayout. Rebuilt when the language changes.
    /// Its navigation bar holds the search button (an empty search page) and the scan button.
    /// </summary>
    public class HomePage : XamlContentPage
    {
        private readonly FlowLayout _tiles;

        private IConfigurationProvider ConfigurationProvider => AppContainer.Resolve<IConfigurationProvider>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public HomePage()
        {
            _tiles = new FlowLayout { Template = new DataTemplate(CreateTileView) };
            _navigationBar = new NavigationBar
            {
                AdditionalCenterRightButton = new StateView { Command = new Command(() => Open(() => NavService.PresentSearchPage())), Content = new StateIcon { Images = Images.SEARCH_BUTTON_STATE } },
                AdditionalRightButton = new StateView { Command = new Command(() => Open(PageFlowManager.DoScanFlow)), Content = new StateIcon { Images = Images.SCAN_BUTTON_STATE } }
            };
            // The proportional rectangle 0,0,1,1 with all flags proportional makes the stack fill
            // the whole absolute layout.
            Children.Add(new StackLayout
            {
                Spacing = 0,
                Children = { _navigationBar, new ScrollView { Content = _tiles, VerticalOptions = LayoutOptions.FillAndExpand } }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            LoadTiles();
            MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, sender => LoadTiles());
        }

        private void LoadTiles()
        {
            var region = RegionMgr.GetRegionCode();
            var language = RegionMgr.GetAppLanguage();
            // A banner with an empty Region or Language applies to every region or language, and a
            // null banner list gives no tiles. For region US and language en, a banner with an
            // empty Region and Language en is kept, while one with Language fr is dropped. OrderBy
            // is stable, so equal positions keep their configured order.
            var banners = (ConfigurationProvider.GetBanners() ?? Enumerable.Empty<BannerDto>())
                .Where(b => (string.IsNullOrEmpty(b.Region) || b.Region == region)
                            && (string.IsNullOrEmpty(b.Language) || b.Language == language))
                .OrderBy(b => b.Position);

            // A new collection replaces every tile.
            _tiles.Source = new ObservableCollection<SectionTileViewModel>(banners.Select(b => new SectionTileViewModel(b)));
        }

        private async void Open(Func<Task> open)
        {
            try
            {
                // Exceptions from the awaited action are caught here, because an async void method
                // has no caller that could observe them.
                await open();
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }

        /// <summary>
        /// Builds each tile from the template and binds it to its SectionTileViewModel: the image
        /// to ImageUrl, the label to Title, and a tap anywhere on the tile to TappedCommand.
        /// </summary>
        private static View CreateTileView()
        {
            // The height is scaled from a 400-unit design height by VisualDesign.ScaleHeight, and
            // AspectFill crops the image to fill it.
            var image = new HomeImage { HeightRequest = VisualDesign.ScaleHeight(400), Aspect = Aspect.AspectFill };
            image.SetBinding(Image.SourceProperty, nameof(SectionTileViewModel.ImageUrl));

            var title = new Label { HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, nameof(SectionTileViewModel.Title));

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SectionTileViewModel.TappedCommand));

            var tile = new StackLayout { Spacing = 0, Children = { image, title } };
            tile.GestureRecognizers.Add(tap);
            return tile;
        }
    }
}
