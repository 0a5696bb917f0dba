using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The loyalty dashboard: a tab strip named from the loyalty_tabs config, the card's data, the
    /// shopper's offers and the configured challenges. The overview card and the tier table load
    /// their own data.
    /// </summary>
    public partial class LoyaltyMainPageViewModel : PageViewModel
    {
        /// <summary>
        /// The tabs of the loyalty page. A deep link casts a tab's position in the loyalty_tabs
        /// config to this enum, so the config must list the tabs in this order.
        /// </summary>
        public enum LoyaltyTabType
        {
            SUMMARY,
            OFFERS,
            BENEFITS,
            CHALLENGES
        }

        private IList<string> _tabs;
        private LoyaltyTabType _selectedTab;
        private string _cardNumber;
        private bool _isLoyaltyMember;
        private decimal _rewardsBalance;
        private IEnumerable<LoyaltyOffer> _offers = Enumerable.Empty<LoyaltyOffer>();
        private IEnumerable<LoyaltyChallengeTile> _challenges = Enumerable.Empty<LoyaltyChallengeTile>();

        private LoyaltyManager LoyaltyMgr => AppContainer.Resolve<LoyaltyManager>();
        private OffersManager OffersMgr => AppContainer.Resolve<OffersManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private IConfigurationProvider ConfigProvider => AppContainer.Resolve<IConfigurationProvider>();
        private DeepLinkService DeepLinkSvc => AppContainer.Resolve<DeepLinkService>();

        public LoyaltyMainPageViewModel()
        {
            Tabs = GetTabTitles();
            MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, sender => Tabs = GetTabTitles());
        }

        protected override string ScreenName => "Loyalty";

        /// <summary>
        /// Tab titles in the app language, in loyalty_tabs order (the order of LoyaltyTabType).
        /// </summary>
        public IList<string> Tabs
        {
            get => _tabs;
            private set => SetProperty(ref _tabs, value);
        }

        public LoyaltyTabType SelectedTab
        {
            get => _selectedTab;
            private set
            {
                if (SetProperty(ref _selectedTab, value))
                {
                    RaisePropertyChanged(nameof(SelectedTabIndex));
                    RaisePropertyChanged(nameof(IsSummarySelected));
                    RaisePropertyChanged(nameof(IsOffersSelected));
                    RaisePropertyChanged(nameof(IsBenefitsSelected));
                    RaisePropertyChanged(nameof(IsChallengesSelected));
                }
            }
        }

        public int SelectedTabIndex => (int)SelectedTab;

        public bool IsSummarySelected => SelectedTab == LoyaltyTabType.SUMMARY;

        public bool IsOffersSelected => SelectedTab == LoyaltyTabType.OFFERS;

        public bool IsBenefitsSelected => SelectedTab == LoyaltyTabType.BENEFITS;

        public bool IsChallengesSelected => SelectedTab == LoyaltyTabType.CHALLENGES;

        /// <summary>
        /// Takes a title from Tabs.
        /// </summary>
        public ICommand SelectTabCommand => new Command<string>(title =>
        {
            var index = Tabs?.IndexOf(title) ?? -1;
            if (index >= 0)
            {
                ChangeTab((LoyaltyTabType)index);
            }
        });

        public string CardNumber
        {
            get => _cardNumber;
            private set => SetProperty(ref _cardNumber, value);
        }

        /// <summary>
        /// False when the shopper has no loyalty card.
        /// </summary>
        public bool IsLoyaltyMember
        {
            get => _isLoyaltyMember;
            private set => SetProperty(ref _isLoyaltyMember, value);
        }

        /// <summary>
        /// Unexpired rewards, in money.
        /// </summary>
        public decimal RewardsBalance
        {
            get => _rewardsBalance;
            private set => SetProperty(ref _rewardsBalance, value);
        }

        /// <summary>
        /// Unexpired offers in their configured order.
        /// </summary>
        public IEnumerable<LoyaltyOffer> Offers
        {
            get => _offers;
            private set
            {
                if (SetProperty(ref _offers, value))
                {
                    RaisePropertyChanged(nameof(HasOffers));
                }
            }
        }

        public bool HasOffers => Offers.Any();

        /// <summary>
        /// The configured challenge tiles in the app language.
        /// </summary>
        public IEnumerable<LoyaltyChallengeTile> Challenges
        {
            get => _challenges;
            private set => SetProperty(ref _challenges, value);
        }

        /// <summary>
        /// Takes a tile from Challenges and opens its link.
        /// </summary>
        public ICommand OpenChallengeCommand => new Command<LoyaltyChallengeTile>(async tile => await DeepLinkSvc.Handle(tile.Link));

        public void ChangeTab(LoyaltyTabType tab)
        {
            SelectedTab = tab;
        }

        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                var loyaltyData = await LoyaltyMgr.GetLoyaltyData(true);
                IsLoyaltyMember = loyaltyData != null;
                CardNumber = loyaltyData?.CardNumber;
                RewardsBalance = await LoyaltyMgr.GetRewardsBalance();
                var offers = await OffersMgr.GetOffers();
                Offers = (offers ?? Enumerable.Empty<LoyaltyOffer>()).Where(o => !o.IsExpired).OrderBy(o => o.Position).ToList();
                Challenges = ConfigProvider.GetLoyaltyChallengeTiles().Where(c => c.Language == RegionMgr.GetAppLanguage()).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private IList<string> GetTabTitles()
        {
            var language = RegionMgr.GetAppLanguage();
            return (StaticConfigurationManager.GetLoyaltyMenuItems() ?? Enumerable.Empty<LoyaltyMenuItem>())
                .Select(item => item.Labels?.FirstOrDefault(l => l.Language == language)?.Text ?? item.Label)
                .ToList();
        }
    }
}
