using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The app's tab bar: Shop (Home), My Bag, Wishlist, More (Profile) and, when the loyalty
    /// feature is on, Loyalty, which needs a signed-in user. Home is selected when the page
    /// first appears. The bag tab's badge is the bag's item count, re-read whenever the bag
    /// changes; tab titles follow language changes.
    /// </summary>
    public class TabbedPage : TabbedContentPage
    {
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        public TabbedPage()
        {
            RegisterPages(
                CreateTab(TabType.Home, "Shop", Images.MENU_SHOP_STATE, () => CreateRootPage(TabType.Home)),
                CreateTab(TabType.MyBag, "MyBag", Images.MENU_BAG_STATE, () => CreateRootPage(TabType.MyBag), () => BagMgr.GetBagItemsQuantity()),
                CreateTab(TabType.Wishlist, "Wishlist", Images.MENU_WISHLIST_STATE, () => CreateRootPage(TabType.Wishlist), requiresAuthentication: true),
                CreateTab(TabType.Profile, "More", Images.MENU_PROFILE_STATE, () => CreateRootPage(TabType.Profile)),
                CreateTab(TabType.Loyalty, "Loyalty", Images.MENU_LOYALTY_STATE, () => CreateRootPage(TabType.Loyalty), requiresAuthentication: true));

            MessagingCenter.Subscribe<BagManager>(this, Messages.BAG_CHANGED_EVENT, sender =>
                Device.BeginInvokeOnMainThread(() => Tabs.Single(t => t.Type == TabType.MyBag).UpdateBadgeValue()));
            MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, sender =>
            {
                foreach (var tab in Tabs)
                    tab.Title = LocalizationService.GetText(tab.TitleKey);
            });
        }

        /// <summary>
        /// Navigation stack of a tab; null until the tab has been shown once.
        /// </summary>
        public NavigationPage GetPageForTab(TabType tabType)
        {
            return Tabs.SingleOrDefault(t => t.Type == tabType)?.Page;
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            if (CurrentPage == null)
                await SelectTab(TabType.Home, false);
        }

        /// <summary>
        /// First page of each tab's stack.
        /// </summary>
        private static PageBase CreateRootPage(TabType tabType)
        {
            switch (tabType)
            {
                case TabType.MyBag:
                    return new MyBagPage();
                case TabType.Wishlist:
                    return new WishlistPage();
                case TabType.Profile:
                    return new MorePage();
                case TabType.Loyalty:
                    return new LoyaltyMainPage();
                default:
                    return new HomePage();
            }
        }
    }
}
