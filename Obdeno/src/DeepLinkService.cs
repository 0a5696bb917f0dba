/*
 * Turns deep-link strings that start with the brand action prefix into app navigation and bag or
 * wishlist actions. While the tabbed page is not yet initialized, Handle parks links in a queue.
 * Initialize subscribes to the tabbed-page event, whose handler replays that queue in arrival
 * order under the same semaphore. Once the page exists, each link is tried against an ordered list
 * of regex handlers, and the first pattern that matches wins. HandleAction turns the capture
 * groups into a positional argument list, and each Show or Add method picks its ids from that list
 * by index before calling navigation, bag, wishlist or platform services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Obdeno
{
    public class DeepLinkService
    {
        /// <summary>
        /// Character class for one path segment, wrapped in a group so each segment becomes one
        /// capture and one entry in the argument list.
        /// </summary>
        private const string PLACEHOLDER_PATTERN = "([a-zA-Z-&'\" .,@0-_9+()]*)";

        /// <summary>
        /// Two groups: the first is the product id, and the second is an optional trailing part
        /// that may start with a slash.
        /// </summary>
        private const string PLACEHOLDER_PATTERN_WITH_QUERY
            = "([a-zA-Z-&'\" .,@0-9+()]*)(/?[\\w\\.?=%&=\\-_@/$,]*)";

        /// <summary>
        /// Page name in a more link that opens the store locator; the switch compares it exactly,
        /// so case matters.
        /// </summary>
        private const string STORE_LOCATOR_MORE_PAGE_NAME = "store";

        /// <summary>
        /// Handle tries these in list order, and the first entry whose pattern matches ends the
        /// search, so a specific pattern has to stay ahead of any broader one that could match the
        /// same link.
        /// </summary>
        private readonly List<Func<string, Task<bool>>> _handlers;

        /// <summary>
        /// Read on each use, so every pattern below is rebuilt from the current prefix whenever it
        /// is evaluated.
        /// </summary>
        string ActionPrefix => BrandUris.ActionPrefix;

        /// <summary>
        /// Each service property resolves from the container on every access instead of keeping the
        /// instance.
        /// </summary>
        INavigationService NavigationService => AppContainer.Resolve<INavigationService>();
        IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        BagManager BagMgr => AppContainer.Resolve<BagManager>();
        WishlistManager WishlistMgr => AppContainer.Resolve<WishlistManager>();
        RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();


        #region Handlers

        /// <summary>
        /// Every pattern is anchored with ^ and $, so a link matches only when all of it fits the
        /// pattern; otherwise it moves on to later handlers.
        /// </summary>
        string PATTERN_SHOP => $"^{ActionPrefix}\\/\\/shop$";
        /// <summary>
        /// Localized variants carry one id for the US region and one for every other region, and
        /// the handler chooses between them when it runs.
        /// </summary>
        string PATTERN_CATEGORY_LOCALIZED => $"^{ActionPrefix}\\/\\/shop\\/category\\/US\\/{PLACEHOLDER_PATTERN}\\/CA\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_CATEGORY => $"^{ActionPrefix}\\/\\/shop\\/category\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_CATEGORY_LIST_LOCALIZED => $"^{ActionPrefix}\\/\\/shop\\/categorylist\\/US\\/{PLACEHOLDER_PATTERN}\\/CA\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_CATEGORY_LIST => $"^{ActionPrefix}\\/\\/shop\\/categorylist\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_PRODUCTS_LOCALIZED => $"^{ActionPrefix}\\/\\/shop\\/products\\/US\\/{PLACEHOLDER_PATTERN}\\/CA\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_PRODUCTS => $"^{ActionPrefix}\\/\\/shop\\/products\\/{PLACEHOLDER_PATTERN}$";
        /// <summary>
        /// Filter variants put the refinement list after a /filter/ segment; it arrives as the last
        /// argument and is parsed by GetRefinements.
        /// </summary>
        string PATTERN_PRODUCTS_FILTER => $"^{ActionPrefix}\\/\\/shop\\/products\\/{PLACEHOLDER_PATTERN}\\/filter\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_PRODUCTS_LOCALIZED_FILTER => $"^{ActionPrefix}\\/\\/shop\\/products\\/US\\/{PLACEHOLDER_PATTERN}\\/CA\\/{PLACEHOLDER_PATTERN}\\/filter\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_PRODUCT_DETAILS => $"^{ActionPrefix}\\/\\/shop\\/product\\/{PLACEHOLDER_PATTERN_WITH_QUERY}$";
        string PATTERN_OUTFIT => $"^{ActionPrefix}\\/\\/shop\\/outfit\\/{PLACEHOLDER_PATTERN}$";

        string PATTERN_EMAIL => $"^{ActionPrefix}\\/\\/email\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_SEARCH => $"^{ActionPrefix}\\/\\/search\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_MORE => $"^{ActionPrefix}\\/\\/more\\/{PLACEHOLDER_PATTERN}$";

        string PATTERN_MY_BAG => $"^{ActionPrefix}\\/\\/mybag$";
        string PATTERN_WISHLIST => $"^{ActionPrefix}\\/\\/wishlist$";
        string PATTERN_ADD_TO_BAG => $"^{ActionPrefix}\\/\\/addtobag\\/{PLACEHOLDER_PATTERN}\\/quantity\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_ADD_TO_WISHLIST => $"^{ActionPrefix}\\/\\/addtowishlist\\/{PLACEHOLDER_PATTERN}$";
        string PATTERN_SCAN_NOW => $"^{ActionPrefix}\\/\\/scan-now$";

        /// <summary>
        /// Unlike the other patterns, the loyalty segment accepts any non-empty text, slashes
        /// included.
        /// </summary>
        string PATTERN_LOYALTY_PATH => $"^{ActionPrefix}\\/\\/loyalty\\/{"(.+)"}$";

        #endregion

        /// <summary>
        /// Links received before the tabbed page exists, kept in arrival order until
        /// OnTabbedPageInitialized replays them.
        /// </summary>
        private readonly Queue<string> _pendingQueue = new Queue<string>();
        /// <summary>
        /// Count of one, used as an async lock so enqueueing in Handle and draining in
        /// OnTabbedPageInitialized never touch the queue at the same time.
        /// </summary>
        private readonly SemaphoreSlim _pendingQueueSemaphore = new SemaphoreSlim(1);

        public DeepLinkService()
        {
            // Each entry pairs one pattern with its handler through HandleAction, which yields
            // false on no match so Handle moves to the next entry.
            _handlers = new List<Func<string, Task<bool>>>
            {
                action => HandleAction(action, PATTERN_SHOP, ShowShop),
                action => HandleAction(action, PATTERN_CATEGORY_LOCALIZED, ShowCategoryLocalized),
                action => HandleAction(action, PATTERN_CATEGORY, ShowCategory),
                action => HandleAction(action, PATTERN_CATEGORY_LIST_LOCALIZED, ShowCategoryListLocalized),
                action => HandleAction(action, PATTERN_CATEGORY_LIST, ShowCategoryList),
                action => HandleAction(action, PATTERN_PRODUCTS_LOCALIZED, ShowProductsLocalized),
                action => HandleAction(action, PATTERN_PRODUCTS, ShowProducts),
                action => HandleAction(action, PATTERN_PRODUCTS_FILTER, ShowProductsFilter),
                action => HandleAction(action, PATTERN_PRODUCTS_LOCALIZED_FILTER, ShowProductsLocalizedFilter),
                action => HandleAction(action, PATTERN_PRODUCT_DETAILS, ShowProductDetails),
                action => HandleAction(action, PATTERN_OUTFIT, ShowEnsemble),

                action => HandleAction(action, PATTERN_EMAIL, ShowEmail),
                action => HandleAction(action, PATTERN_SEARCH, ShowSearch),
                action => HandleAction(action, PATTERN_MORE, ShowPageInMore),

                action => HandleAction(action, PATTERN_MY_BAG, ShowMyBag),
                action => HandleAction(action, PATTERN_WISHLIST, ShowWishList),
                action => HandleAction(action, PATTERN_ADD_TO_BAG, AddToMyBag),
                action => HandleAction(action, PATTERN_ADD_TO_WISHLIST, AddToWishList),

                action => HandleAction(action, PATTERN_SCAN_NOW, ScanNow),
                action => HandleAction(action, PATTERN_LOYALTY_PATH, ShowLoyaltyTab),
            };
        }

        /// <summary>
        /// Queued links are replayed only through this subscription, so until it runs, links that
        /// arrived early stay in the queue.
        /// </summary>
        public void Initialize()
        {
            App.TabbedPageInitialized += OnTabbedPageInitialized;
        }

        /// <summary>
        /// Replays parked links in arrival order and empties the queue in one step after all have
        /// run. The semaphore is held for the whole replay, so a Handle call that still sees the
        /// page as uninitialized waits, then rechecks.
        /// </summary>
        private async void OnTabbedPageInitialized(object sender, EventArgs args)
        {
            await _pendingQueueSemaphore.WaitAsync();

            try
            {
                foreach (string action in _pendingQueue)
                {
                    Logging.Log($"DeepLinkService.OnTabbedPageInitialized: Handle action: {action}");
                    await Handle(action);
                }

                _pendingQueue.Clear();
            }
            finally
            {
                _pendingQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Links are queued before validation, so an invalid one is only rejected when it is
        /// replayed. A valid link that matches no pattern ends without a log line. A handler's
        /// exceptions are logged here and not rethrown.
        /// </summary>
        public async Task Handle(string action)
        {
            if (!App.IsTabbedPageInitialized)
            {
                await _pendingQueueSemaphore.WaitAsync();

                try
                {
                    // Checked again under the semaphore: a replay that ran while this call waited
                    // has already emptied the queue, so the link is handled now instead.
                    if (!App.IsTabbedPageInitialized)
                    {
                        Logging.Log($"DeepLinkService.Handle: Enqueueing action: {action}");
                        _pendingQueue.Enqueue(action);
                        return;
                    }
                }
                finally
                {
                    _pendingQueueSemaphore.Release();
                }
            }

            if (!IsActionValid(action))
            {
                Logging.Log($"DeepLinkService.Handle: action not valid: {action}");
                return;
            }

            try
            {
                foreach (Func<string, Task<bool>> handler in _handlers)
                {
                    bool isHandled = await handler(action);
                    if (isHandled)
                    {
                        Logging.Log($"DeepLinkService.Handle: action handled: {action}");
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogError($"Unable to handle deeplink message", e);
            }
        }

        /// <summary>
        /// The prefix check ignores case, but the regex patterns are case-sensitive, so a link that
        /// passes here can still match no handler.
        /// </summary>
        public bool IsActionValid(string action)
        {
            return !string.IsNullOrWhiteSpace(action) &&
                action.StartsWith(ActionPrefix, StringComparison.OrdinalIgnoreCase);
        }

        #region Handlers

        /// <summary>
        /// Returns true when the pattern matches, even if the handler then does nothing. Empty
        /// captures become null, so each group keeps its position. For example, in
        /// "products/US//CA/abc", argument 0 is null and "abc" is argument 1.
        /// </summary>
        private async Task<bool> HandleAction(string action,
            string pattern,
            Func<List<string>, Task> handlerFunc)
        {
            Match match = Match(action, pattern);
            if (match != null)
            {
                var arguments = new List<string>();

                // Group 0 is the whole match and is skipped, so argument 0 is the first
                // parenthesized group.
                for (int i = 1; i < match?.Groups.Count; i++)
                {
                    var argument = match?.Groups[i]?.Captures;
                    if (argument is { Count: > 0 })
                    {
                        string value = argument[0]?.Value;
                        // Non-empty values are trimmed before they reach the handler.
                        arguments.Add(string.IsNullOrEmpty(value) ? null : value.Trim());
                    }
                }

                // Awaited here, so Handle moves on only after the handler finishes, and the
                // handler's exceptions reach the catch in Handle.
                await handlerFunc.Invoke(arguments);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a new Regex on each call and returns null on no match, which HandleAction reads
        /// as not this handler.
        /// </summary>
        private Match Match(string action, string pattern)
        {
            var regex = new Regex(pattern);
            if (regex.IsMatch(action)) return regex.Match(action);
            return null;
        }

        #region ShopToPageModel

        /// <summary>
        /// Only the id group is used, so any trailing part captured by the query pattern is
        /// ignored; an empty id opens nothing.
        /// </summary>
        private async Task ShowProductDetails(List<string> arguments)
        {
            var skuCode = arguments.ElementAtOrDefault(0);

            if (skuCode != null)
                await NavigationService.NavigateToProduct(skuCode);
        }

        private async Task ShowShop(List<string> arguments)
        {
            await NavigationService.NavigateToHome();
        }

        /// <summary>
        /// In the US region the first captured id is used, and in any other region the second. An
        /// empty group gives null, so nothing is opened.
        /// </summary>
        private async Task ShowCategoryLocalized(List<string> arguments)
        {
            // For example, with captures "12" and "34", a US device opens category 12 and any
            // other region opens 34.
            var categoryId = RegionMgr.GetRegionCode() == RegionManager.US ? arguments.ElementAtOrDefault(0) : arguments.ElementAtOrDefault(1);

            if (categoryId != null)
                await NavigationService.NavigateToCategory(categoryId);
        }

        private async Task ShowCategory(List<string> arguments)
        {
            var categoryId = arguments.ElementAtOrDefault(0);

            if (categoryId != null)
                await NavigationService.NavigateToCategory(categoryId);
        }

        private async Task ShowCategoryListLocalized(List<string> arguments)
        {
            // Same region rule as ShowCategoryLocalized: argument 0 for US, argument 1 otherwise.
            var categoryListId = RegionMgr.GetRegionCode() == RegionManager.US ? arguments.ElementAtOrDefault(0) : arguments.ElementAtOrDefault(1);

            if (categoryListId != null)
                await NavigationService.NavigateToCategoryList(categoryListId);
        }

        private async Task ShowCategoryList(List<string> arguments)
        {
            var categoryListId = arguments.ElementAtOrDefault(0);

            if (categoryListId != null)
                await NavigationService.NavigateToCategoryList(categoryListId);
        }

        /// <summary>
        /// Same region rule; the chosen value is the search criteria, and an empty group opens
        /// nothing.
        /// </summary>
        private async Task ShowProductsLocalized(List<string> arguments)
        {
            var criteria = RegionMgr.GetRegionCode() == RegionManager.US ? arguments.ElementAtOrDefault(0) : arguments.ElementAtOrDefault(1);

            if (criteria != null)
                await NavigationService.NavigateToShopCategory(criteria, false);
        }

        private async Task ShowProducts(List<string> arguments)
        {
            var criteria = arguments.ElementAtOrDefault(0);

            if (criteria != null)
                await NavigationService.NavigateToShopCategory(criteria, false);
        }

        private async Task ShowProductsFilter(List<string> arguments)
        {
            var criteria = arguments.ElementAtOrDefault(0);
            var filter = arguments.ElementAtOrDefault(1);
            // Built even when criteria is null, but GetRefinements is deferred, so nothing is
            // parsed unless navigation happens.
            var refinements = GetRefinements(filter);

            if (criteria != null)
                await NavigationService.NavigateToShopCategory(criteria, refinements);
        }

        private async Task ShowProductsLocalizedFilter(List<string> arguments)
        {
            var criteria = RegionMgr.GetRegionCode() == RegionManager.US ? arguments.ElementAtOrDefault(0) : arguments.ElementAtOrDefault(1);
            // The US and other-region ids take arguments 0 and 1, so the filter is argument 2. For
            // example, captures "a", "b" and "c=1" give criteria "a" in the US, "b" elsewhere, and
            // the refinement (c, 1).
            var filter = arguments.ElementAtOrDefault(2);
            var refinements = GetRefinements(filter);

            if (criteria != null)
                await NavigationService.NavigateToShopCategory(criteria, refinements);
        }

        /// <summary>
        /// Parses "a=1,b=2" into ("a",{1,1}) and ("b",{2,2}). Pieces without exactly one '=' are
        /// dropped. Evaluation is deferred until enumeration. A null filter gives no refinements.
        /// </summary>
        private IEnumerable<(string Id, RefinementOption Option)> GetRefinements(string filterStr)
        {
            // A null or empty filter splits into one empty piece, which has no '=' and is dropped;
            // "x=1=2" has three parts and is dropped too.
            return (filterStr ?? string.Empty).Split(',')
                .Where(rp => rp.Split('=').Count() == 2)
                .Select(p =>
                {
                    // Split again because the Where clause passes on the whole piece, not its
                    // parts; the value serves as both Value and Text.
                    var strs = p.Split('=');
                    return (
                        strs[0],
                        new RefinementOption
                        {
                            Value = strs[1],
                            Text = strs[1],
                        }
                    );
                });
        }

        /// <summary>
        /// Outfit links open by ensemble id, and an empty id group does nothing.
        /// </summary>
        private async Task ShowEnsemble(List<string> arguments)
        {
            var ensembleId = arguments.ElementAtOrDefault(0);

            if (ensembleId != null)
                await NavigationService.NavigateToOutfit(ensembleId);
        }

        /// <summary>
        /// Platform.CreateEmail is called without awaiting, and a completed task is returned at
        /// once.
        /// </summary>
        private Task ShowEmail(List<string> arguments)
        {
            var toEmail = arguments.ElementAtOrDefault(0);

            if (toEmail != null)
                Platform.CreateEmail(toEmail);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Goes home first, then opens search with '+' turned into spaces and the text upper-cased:
        /// "red+dress" becomes "RED DRESS". A missing term is passed as null.
        /// </summary>
        private async Task ShowSearch(List<string> argument)
        {
            string criteria = argument.ElementAtOrDefault(0);
            await NavigationService.NavigateToHome();
            await NavigationService.PresentSearchPage(criteria?.Replace("+", " ").ToUpperInvariant());
        }

        /// <summary>
        /// Only "profile" and the store page name do anything, and any other or missing name is
        /// ignored. The profile page is shown only after CheckAuthorization succeeds, while the
        /// store locator needs no sign-in.
        /// </summary>
        private async Task ShowPageInMore(List<string> arguments)
        {
            var pageName = arguments.ElementAtOrDefault(0);

            switch (pageName)
            {
                case "profile":
                    if(!await CheckAuthorization()) return;
                    await NavigationService.NavigateToProfile();
                    await NavigationService.PresentProfilePage();
                    break;

                case STORE_LOCATOR_MORE_PAGE_NAME:
                    await NavigationService.NavigateToProfile();
                    await NavigationService.PresentStoreLocatorPage();
                    break;

            }
        }

        #endregion

        #region MyBagToPageModel

        /// <summary>
        /// Selects the bag tab, then pops navigation back to the root page.
        /// </summary>
        private async Task ShowMyBag(List<string> arguments)
        {
            await PageFlowManager.TabbedPage.SelectTab(TabType.MyBag, false);
            await NavigationService.PopToRootAsync();
        }

        private async Task ShowWishList(List<string> arguments)
        {
            await NavigationService.ShowWishlist();
        }

        /// <summary>
        /// Failures from the product lookup or from adding go to App.HandleException. A missing SKU
        /// or a bad quantity shows an alert and stops instead.
        /// </summary>
        private async Task AddToMyBag(List<string> arguments)
        {
            var skuCode = arguments.ElementAtOrDefault(0);
            var quantity = arguments.ElementAtOrDefault(1);

            try
            {
                var bagItem = await CreateBagItemIfValidProduct(skuCode, quantity);
                if (bagItem == null)
                {
                    AlertService.DisplayAlert(LocalizationService.GetText("UnableToAddProductToBag"), null);
                    return;
                }

                BagMgr.IsBagEmpty();
                await BagMgr.AddToBag(bagItem);

                // Navigation switches to the bag tab and shows the confirmation only after the
                // item has been added.
                await NavigationService.SelectTab(TabType.MyBag);
                await NavigationService.PopToRootAsync();
                await NavigationService.ShowMessage(LocalizationService.GetText("AddedToBag"), Images.BAG_WHITE);
            }
            catch (Exception ex)
            {
                App.HandleException(LocalizationService.GetText("UnableToAddProductToBag"), ex);
            }
        }

        private async Task AddToWishList(List<string> arguments)
        {
            var skuCode = arguments.ElementAtOrDefault(0);
            // The id segment may hold several comma-separated SKU codes, and blank pieces are
            // dropped: "A,,B" adds A and B, and a list with no codes does nothing.
            var skuCodes = skuCode.Split(',').Where(p => !string.IsNullOrWhiteSpace(p)).ToList();

            if (skuCodes.Any())
            {
                try
                {
                    await WishlistMgr.AddProductsToWishlist(skuCodes, true);
                    // The wishlist opens only after the add succeeds.
                    await ShowWishList(arguments);
                }
                catch (Exception ex)
                {
                    App.HandleException(LocalizationService.GetText("UnableToAddProductToWishlist"), ex);
                }
            }
        }

        private async Task ScanNow(List<string> arguments)
        {
            await NavigationService.PresentScanCodePage();
        }

        private async Task<bool> CheckAuthorization()
        {
            // True when EnsureAuthenticatedUser returns a non-null result.
            return await PageFlowManager.EnsureAuthenticatedUser(AuthenticationContext.Unspecified) != null;
        }

        /// <summary>
        /// The product's SKU list must contain the exact code from the link, and the quantity must
        /// parse to at least 1. A non-numeric quantity parses to 0, so "abc" or "0" gives null.
        /// </summary>
        private async Task<BagItem> CreateBagItemIfValidProduct(string skuCode, string quantity)
        {
            var product = await ProductManager.GetProductDetails(skuCode);
            var sku = product.Skus.FirstOrDefault(sk => sk.Code == skuCode);
            int.TryParse(quantity, out int quantityInt);

            if (sku == null || quantityInt < 1) return null;

            return new BagItem
            {
                ProductName = product.Name,
                SkuCode = sku.Code,
                Quantity = quantityInt,
                Price = sku.Price,
            };
        }

        #endregion

        /// <summary>
        /// Does nothing while the tabbed page is not initialized; otherwise the captured text picks
        /// the loyalty tab.
        /// </summary>
        private async Task ShowLoyaltyTab(List<string> arguments)
        {
            if (App.IsTabbedPageInitialized)
            {
                string scanPass = arguments.ElementAtOrDefault(0);
                LoyaltyMainPageViewModel.LoyaltyTabType tab = GetTabFromArg(scanPass);
                await NavigationService.ShowLoyaltyPage(tab);
            }
        }

        /// <summary>
        /// Compares the argument with the menu labels, ignoring case, and returns the matching
        /// item's position in the configured list as the tab value. For example, a match on the
        /// third item gives value 2, and no match gives SUMMARY.
        /// </summary>
        private LoyaltyMainPageViewModel.LoyaltyTabType GetTabFromArg(string arg)
        {
            var menuItems = StaticConfigurationManager.GetLoyaltyMenuItems().ToList();
            LoyaltyMenuItem item = menuItems.FirstOrDefault(lt => arg.Equals(lt.Label, StringComparison.InvariantCultureIgnoreCase));
            if (item != null)
            {
                return (LoyaltyMainPageViewModel.LoyaltyTabType)menuItems.IndexOf(item);
            }

            return LoyaltyMainPageViewModel.LoyaltyTabType.SUMMARY;
        }

        #endregion
    }
}
