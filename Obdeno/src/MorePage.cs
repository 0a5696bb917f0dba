/*
 * Renders the configured menu as buttons in a scrolling stack. LoadMenu keeps every configured
 * item in _moreItems but gives the bindable layout only the top-level ones, each wrapped in a
 * MorePageMenuItemDefinition that calls OnItemTapped. OnItemTapped then uses the kept list to find
 * an entry's children or picks an action by its Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// First page of the Profile tab: a menu built from the profile_items configuration, each
    /// entry titled in the app language. An entry that other entries name as their ParentId
    /// opens an InfoPage listing those entries as web links (GetLink of their Id). Otherwise the
    /// Id decides: "profile" and "orders" (both need a signed-in user) open the profile and the
    /// order history, "store" the store locator, "region" the change-region flow; any other Id
    /// opens the web link with that Id. Rebuilt when the language changes.
    /// </summary>
    public class MorePage : XamlContentPage
    {
        private readonly StackLayout _menu;
        /// <summary>
        /// Holds child entries as well as top-level ones, because taps look up children here rather
        /// than in the displayed collection.
        /// </summary>
        private List<MoreItem> _moreItems;

        private IConfigurationProvider ConfigurationProvider => AppContainer.Resolve<IConfigurationProvider>();
        private IDialogService DialogService => AppContainer.Resolve<IDialogService>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public MorePage()
        {
            _menu = new StackLayout();
            BindableLayout.SetItemTemplate(_menu, new DataTemplate(CreateMenuItemView));
            Children.Add(new ScrollView { Content = _menu }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            LoadMenu();
            // A whole new items source is built, rather than existing titles being edited, so
            // GetTitle runs again for every entry in the new language.
            MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, sender => LoadMenu());
        }

        private void LoadMenu()
        {
            _moreItems = ConfigurationProvider.GetMoreItems().ToList();
            // Entries with a ParentId never reach the top-level menu; they appear only in the
            // InfoPage of their parent.
            var menuItems = _moreItems
                .Where(item => string.IsNullOrEmpty(item.ParentId))
                .Select(item => new MorePageMenuItemDefinition(GetTitle(item), definition => OnItemTapped(item, definition),
                    item.Id == "profile" || item.Id == "orders"));
            BindableLayout.SetItemsSource(_menu, new ObservableCollection<MenuItemDefinition>(menuItems));
        }

        private string GetTitle(MoreItem item)
        {
            var language = RegionMgr.GetAppLanguage();
            // Fallback order is the label in the app language, then the first label of any
            // language, then the raw Id. For example, with language "fr" and only an "en" label,
            // the English text is used; with Labels null or empty, the Id is used.
            return item.Labels?.FirstOrDefault(l => l.Language == language)?.Text ?? item.Labels?.FirstOrDefault()?.Text ?? item.Id;
        }

        private async void OnItemTapped(MoreItem item, MenuItemDefinition definition)
        {
            try
            {
                // If sign-in is cancelled or fails to produce a token, nothing is opened.
                if (definition.RequiresAuthentication)
                {
                    var user = await PageFlowManager.EnsureAuthenticatedUser(AuthenticationContext.Unspecified);
                    if (user?.Token == null)
                        return;
                }

                // Children are checked before the Id switch, so an entry that has children opens
                // its list even when its Id matches one of the cases below.
                var children = _moreItems.Where(i => i.ParentId == item.Id).ToList();
                if (children.Any())
                {
                    var viewModel = new InfoPageViewModel
                    {
                        Title = GetTitle(item),
                        Items = new ObservableCollection<LinkItemViewModel>(children.Select(c => new LinkItemViewModel(GetTitle(c), StaticConfigurationManager.GetLink(c.Id))))
                    };
                    await NavService.CreateAndPushPageAsync(() => new InfoPage(viewModel));
                    return;
                }

                switch (item.Id)
                {
                    case "profile":
                        await NavService.PresentProfilePage();
                        break;
                    case "orders":
                        await NavService.CreateAndPushPageAsync(() => new OrderHistoryPage());
                        break;
                    // "inbox" opens the inbox message list.
                    case "inbox":
                        await NavService.CreateAndPushPageAsync(() => new InboxMessagesPage());
                        break;
                    case "store":
                        await NavService.PresentStoreLocatorPage();
                        break;
                    case "region":
                        // The region flow starts only when the warning dialog returns true.
                        if (await DialogService.DisplayChangeRegionWarningDialog())
                            await PageFlowManager.DoSelectRegionFlow(false);
                        break;
                    default:
                        // The Id is passed to WebUtil.OpenLink as given, unlike child entries,
                        // whose links come from StaticConfigurationManager.GetLink.
                        WebUtil.OpenLink(item.Id);
                        break;
                }
            }
            catch (Exception e)
            {
                // OnItemTapped is async void, so any failure must be caught here; otherwise it
                // would be rethrown on the UI context.
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }

        private static View CreateMenuItemView()
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(MenuItemDefinition.Title));
            button.SetBinding(Button.CommandProperty, nameof(MenuItemDefinition.TappedCommand));
            // "." binds the button's own binding context, the menu item definition, as the command
            // parameter.
            button.SetBinding(Button.CommandParameterProperty, ".");
            button.SetBinding(IsVisibleProperty, nameof(MenuItemDefinition.IsVisible));
            return button;
        }
    }
}
