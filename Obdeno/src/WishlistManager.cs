using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Keeps the signed-in customer's wish list in memory, loaded from the server on first use and
    /// dropped on login and logout. Entries hold the code they were added with: a SKU code from the
    /// product page, a product code from a product grid. A code matches an entry of the same SKU
    /// or of its product: a product's SKU codes extend its code ("W-TEE-BLK" and "W-TEE-BLK-M").
    /// </summary>
    public class WishlistManager
    {
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        /// <summary>
        /// Null until loaded, and while nobody is signed in.
        /// </summary>
        private Wishlist _wishlist;

        public WishlistManager()
        {
            UserMgr.LoggedIn += OnUserLoggedIn;
            UserMgr.LoggedOut += OnUserLoggedOut;
        }

        /// <summary>
        /// Loads the list unless it is already loaded; force loads it again.
        /// </summary>
        public async Task RefreshWishlist(bool force)
        {
            if (_wishlist != null && !force)
            {
                return;
            }

            var user = await UserMgr.GetUser(false);
            _wishlist = user?.Token == null ? null : await OcapiApi.GetWishlist(user);
        }

        public async Task<IEnumerable<WishlistItem>> GetProductsInWishlist()
        {
            await RefreshWishlist(false);
            return _wishlist?.Items.ToList() ?? Enumerable.Empty<WishlistItem>();
        }

        public bool IsItemInWishlist(string skuCode)
        {
            return _wishlist?.Items.Any(i => IsSameItem(i.Code, skuCode)) ?? false;
        }

        /// <summary>
        /// With askForLogin a shopper who is not signed in is asked to log in first. False when
        /// nobody is signed in afterwards; true once the code is in the list.
        /// </summary>
        public async Task<bool> AddProductToWishlist(string code, Sku sku, bool askForLogin)
        {
            var user = await GetUser(askForLogin);
            if (user?.Token == null)
            {
                return false;
            }

            await RefreshWishlist(false);

            var item = _wishlist.Items.FirstOrDefault(i => IsSameItem(i.Code, code));
            if (item == null)
            {
                item = await OcapiApi.AddItemToWishlist(user, code, _wishlist.Id);
                _wishlist.Items.Add(item);

                // The tracker reads the SKU's colour.
                if (sku?.Color != null)
                {
                    AnalyticsTracker.TrackAddToWishlist(code, sku);
                }
            }

            MessagingCenter.Send(this, Messages.WISHLIST_PRODUCT_ADDED, item);
            return true;
        }

        /// <summary>
        /// The shopper is asked to log in at most once for the whole list.
        /// </summary>
        public async Task AddProductsToWishlist(IEnumerable<string> skuCodes, bool askForLogin)
        {
            var user = await GetUser(askForLogin);
            if (user?.Token == null)
            {
                return;
            }

            foreach (var skuCode in skuCodes)
            {
                await AddProductToWishlist(skuCode, null, false);
            }
        }

        /// <summary>
        /// Removes every entry of the code. True when the code is no longer in the list, whether
        /// or not it was there.
        /// </summary>
        public async Task<bool> RemoveSkuFromWishlist(string code, bool askForLogin)
        {
            var user = await GetUser(askForLogin);
            if (user?.Token == null)
            {
                return false;
            }

            await RefreshWishlist(false);

            foreach (var item in _wishlist.Items.Where(i => IsSameItem(i.Code, code)).ToList())
            {
                await OcapiApi.RemoveItemFromWishlist(user, item, _wishlist.Id);
                _wishlist.Items.Remove(item);

                MessagingCenter.Send(this, Messages.WISHLIST_PRODUCT_REMOVED, item);
            }

            return true;
        }

        private static bool IsSameItem(string itemCode, string code)
        {
            return itemCode == code || itemCode.StartsWith(code + "-") || code.StartsWith(itemCode + "-");
        }

        private async Task<User> GetUser(bool askForLogin)
        {
            return askForLogin
                ? await PageFlowManager.EnsureAuthenticatedUser(AuthenticationContext.Unspecified)
                : await UserMgr.GetUser(false);
        }

        private void OnUserLoggedIn(object sender, AuthEventArgs args)
        {
            _wishlist = null;
        }

        private void OnUserLoggedOut(object sender, AuthEventArgs args)
        {
            _wishlist = null;
            MessagingCenter.Send(this, Messages.WISHLIST_CLEARED);
        }
    }
}
