using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Keeps a single local Bag, MyBag, that is mirrored to a cache entry per user and region.
    /// While a user is logged in, it is also reconciled with the server bag through OcapiApi. Most
    /// server operations return a fresh Bag, which is passed through check and merge steps and then
    /// copied into MyBag by UpdateBag. UpdateBag also saves the cache. Listeners learn of changes
    /// through BAG_CHANGED_EVENT, sent via MessagingCenter.
    /// </summary>
    public class BagManager
    {
        /// <summary>
        /// The same expiry is used when writing the cached bag in SaveBagToCache and when
        /// GetBagFromCache has to create a new cache entry.
        /// </summary>
        static readonly TimeSpan BAG_ITEM_CACHE_EXPIRATION = TimeUtil.NEVER;
        /// <summary>
        /// Cache key segment for anyone not logged in. It is also the fallback when a logged-in
        /// user has no CustomerId. OnUserLoggedIn invalidates the guest entry after saving the
        /// current bag under the user's own key.
        /// </summary>
        private const string GUEST_USER_ID = "GUEST_USER";

        /// <summary>
        /// Each of these properties resolves from AppContainer on every access instead of keeping a
        /// reference, so each use gets whatever the container returns at that moment.
        /// </summary>
        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private IUserCache UserCache => AppContainer.Resolve<IUserCache>();
        private PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();
        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        /// <summary>
        /// Lets only one MergeBag run at a time. No other method acquires it, so edits, refreshes
        /// and removals can still change MyBag while a merge is running.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public BagManager()
        {
            // Starts with an empty Bag so that members reading MyBag work before InitializeBag or
            // any cache load has run.
            MyBag = new Bag();

            // These handlers keep MyBag pointed at the cache entry of whoever is currently signed
            // in. Login merges the guest bag into the user's bag; logout reloads the guest entry.
            UserMgr.LoggedIn += OnUserLoggedIn;
            UserMgr.LoggedOut += OnUserLoggedOut;
        }

        /// <summary>
        /// Payment and address managers are initialized before RefreshBag because its merge steps
        /// read AddressManager.Addresses and PaymentMgr.Payments.
        /// </summary>
        public async Task InitializeBag()
        {
            await PaymentMgr.Initialize();
            await AddressManager.Initialize();
            await RefreshBag();

            MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
        }

        /// <summary>
        /// Reloads MyBag from the cache. For a logged-in user it then reconciles that bag with the
        /// server bag, fetched unless one is passed in, and writes the result back. A guest only
        /// gets the cached bag. Any exception is logged and swallowed, so MyBag may be left holding
        /// the cached bag without the server changes.
        /// </summary>
        public async Task RefreshBag(Bag serverBag = null)
        {
            try
            {
                MyBag = await GetBagFromCache();

                if (await UserMgr.IsLoggedIn())
                {
                    if (serverBag == null)
                    {
                        serverBag = await GetServerBag();
                    }
                    // The cached bag takes the server BagId so that later calls made with
                    // MyBag.BagId go to this server bag.
                    MyBag.BagId = serverBag.BagId;

                    await ShippingManager.Refresh(serverBag);

                    // Each step takes the bag returned by the step before, since most of them
                    // replace it with the server's reply. MergeShipments and MergePayments still
                    // see the cached shipments and payments in MyBag, because UpdateBag only
                    // overwrites MyBag at the end.
                    serverBag = await CheckPlatformType(serverBag);
                    serverBag = await CheckForBOPISItemsOutOfStock(serverBag);
                    serverBag = await CheckForExpiredGwp(serverBag);
                    serverBag = await CheckForGWPChoiceItem(serverBag);
                    serverBag = await CheckForFreeItems(serverBag);
                    serverBag = await CheckForGiftCards(serverBag);
                    serverBag = await CheckForExpiredRewards(serverBag);
                    serverBag = await MergeShipments(serverBag, MyBag.Shipments);
                    serverBag = await MergeBillingAddress(serverBag);
                    serverBag = await MergePayments(serverBag);
                    serverBag = await UpdateStores(serverBag);
                    await UpdateBag(serverBag);
                }
            }
            catch (Exception e)
            {
                Logging.LogError("error refreshing bag", e);
            }
        }

        /// <summary>
        /// Replaced outright by RefreshBag, MergeBag and logout. UpdateBag, in contrast, copies
        /// fields into the existing instance. A reference taken before a replacement therefore does
        /// not see later changes.
        /// </summary>
        public Bag MyBag { get; private set; }

        /// <summary>
        /// Turns gift-card payments into DiscountGiftCard entries that are always marked as
        /// applied. A null Payments list gives an empty sequence. The projection is rebuilt on
        /// every access, so sums over it reflect the payments at that moment.
        /// </summary>
        public IEnumerable<DiscountGiftCard> GiftCards => MyBag.Payments?.Where(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD)
            .Select(p => new DiscountGiftCard
            {
                Name = LocalizationService.GetText("GiftCard"),
                Description = LocalizationService.GetText("GiftCard"),
                IsApplied = true,
                Amount = p.Amount,
                GiftCard = p.GiftCard
            }) ?? Enumerable.Empty<DiscountGiftCard>();

        /// <summary>
        /// The change event is sent after the add finishes on either path, logged in or not.
        /// </summary>
        public async Task AddToBag(BagItem bagItem)
        {
            await AddOrIncrementBagItem(bagItem);

            MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
        }

        /// <summary>
        /// Two lines count as the same product line when they share SkuCode and store id. Two
        /// shipped lines both have a null store id, so they match. The same SKU picked up at a
        /// store forms a separate line.
        /// </summary>
        private static bool BagItemsAreSame(BagItem item1, BagItem item2)
        {
            return item1.SkuCode == item2.SkuCode && (item1.Store?.Id == item2.Store?.Id);
        }

        /// <summary>
        /// When a line matches, the local quantity is raised and the incoming item takes the
        /// combined total. The server therefore receives the new absolute quantity, not a delta.
        /// Example: 2 already in the bag plus 1 added gives 3 on both objects.
        /// </summary>
        private async Task AddOrIncrementBagItem(BagItem bagItem)
        {
            var existingItem = MyBag.Items.FirstOrDefault(i => BagItemsAreSame(i, bagItem));
            if (existingItem != null)
            {
                existingItem.Quantity += bagItem.Quantity;
                bagItem.Quantity = existingItem.Quantity;
            }

            // Logged in, the server bag replaces the local one. Offline, only a new line is
            // appended, since a match was already incremented in place; either way the bag is saved.
            if (await UserMgr.IsLoggedIn())
            {
                // MyBag is passed as the starting bag, so its current shipments decide which
                // shipment the new item joins.
                var serverBag = await AddBagItemToServer(bagItem, MyBag);

                // After an add, GWP choice items and gift-card amounts are recomputed on the
                // returned bag before UpdateBag copies it into MyBag.
                serverBag = await CheckForGWPChoiceItem(serverBag);
                serverBag = await GiftCardManager.UpdateGiftCards(serverBag);

                await UpdateBag(serverBag);
            }
            else
            {
                // Offline, a matched line was already raised in place above, so only a new line is
                // appended.
                if (existingItem == null)
                {
                    MyBag.Items.Add(bagItem);
                }
                await SaveBagToCache();
            }
        }

        /// <summary>
        /// Routes an item to a shipment. Items with a store take the pickup path. Other items go to
        /// shipment "me", unless "me" is a store pickup shipment. In that case the first non-pickup
        /// shipment is used, and one with the default method is created if none exists.
        /// </summary>
        private async Task<Bag> AddBagItemToServer(BagItem bagItem, Bag serverBag)
        {
            if (bagItem.Store != null)
            {
                return await AddBopisBagItem(bagItem, bagItem.Store, serverBag);
            }

           var shipment = serverBag.Shipments?.FirstOrDefault(s => s.Id == "me");
            if (shipment?.ShippingMethod != null && shipment.ShippingMethod.IsStorePickup)
            {
                // If no shipment other than the pickup exists, one is added with the default
                // shipping method and then found again by that method id in the returned bag.
                var alternativeShipment = serverBag.Shipments?.FirstOrDefault(s => !s.ShippingMethod.IsStorePickup);
                if (alternativeShipment == null)
                {
                    serverBag = await OcapiApi.AddShipment(ShippingManager.DefaultShippingMethodId, serverBag.BagId, null);
                    alternativeShipment = serverBag.Shipments.FirstOrDefault(s => s.ShippingMethod.Id == ShippingManager.DefaultShippingMethodId);
                }

                return await AddBagItem(bagItem, alternativeShipment.Id, serverBag);
            }

            return await AddBagItem(bagItem, "me", serverBag);
        }

        /// <summary>
        /// If the server already has this line, the item takes the server line id and is edited to
        /// its quantity instead of being added as a second line. This lookup compares SkuCode and
        /// the Store objects themselves rather than store ids.
        /// </summary>
        private async Task<Bag> AddBagItem(BagItem bagItem, string shipmentId, Bag serverBag)
        {
            var serverBagItem = serverBag.Items.FirstOrDefault(i => i.SkuCode == bagItem.SkuCode && i.Store == bagItem.Store);

            if (serverBagItem != null)
            {
                bagItem.Id = serverBagItem.Id;
                return await EditBagItem(bagItem);
            }

            // The new line is added to the given shipment. UpdateStores then fills in store
            // details on returned lines that carry only a store id.
            var bag = await OcapiApi.AddToShoppingBag(bagItem, MyBag.BagId, shipmentId);
            return await UpdateStores(bag);
        }

        private async Task<Bag> EditBagItem (BagItem item)
        {
            var bag = await OcapiApi.EditItem(item, MyBag.BagId);
            return await UpdateStores(bag);
        }

        /// <summary>
        /// Pickup items are sent only when ShippingManager holds a store pickup with an id. The
        /// item is added to shipment "me". On an error, or when no pickup store is set, MyBag
        /// itself is returned, and the caller carries on with the local bag.
        /// </summary>
        private async Task<Bag> AddBopisBagItem(BagItem bagItem, Store store, Bag serverBag)
        {
            if (ShippingManager.StorePickUp?.Id != null)
            {
                try
                {
                    var bag = await OcapiApi.AddToShoppingBag(bagItem, MyBag.BagId,
                        "me");

                    // The returned line for this store gets the full Store object that was passed
                    // in, replacing whatever the server sent for it.
                    BagItem item = bag.Items.FirstOrDefault(i => i.Store?.Id == store.Id);
                    if (item != null)
                    {
                        item.Store = store;
                    }

                    await ShippingManager.Refresh(bag);
                    return bag;
                }
                catch (Exception e)
                {
                    Logging.LogError("Error adding BOPIS item", e);
                }
            }

            return MyBag;
        }

        /// <summary>
        /// The line is found by the old SKU plus the new item's store, so an edit that changes
        /// SkuCode still finds the original line. The finally block logs the elapsed time and sends
        /// BAG_CHANGED_EVENT even when an exception escapes.
        /// </summary>
        public async Task EditBagItem(BagItem bagItem, string oldSkuCode)
        {
            var start = DateTime.Now;

            try
            {
                // existingItem is only used on the offline path. Logged in, the server line id on
                // bagItem identifies the line.
                var existingItem = MyBag.Items.FirstOrDefault(x => x.SkuCode == oldSkuCode && x.Store?.Id == bagItem.Store?.Id);
                if (await UserMgr.IsLoggedIn())
                {
                    var serverBag = await EditBagItemLoggedIn(bagItem);

                    await UpdateBag(serverBag);
                }
                else
                {
                    await EditBagItemNotLoggedIn(bagItem, existingItem);
                }
            }
            finally
            {
                var time = DateTime.Now - start;
                Logging.Log($"Edit bag item time: {time}");
                MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
            }
        }

        /// <summary>
        /// Gift lines are edited directly. Otherwise, if another line with a different Id now has
        /// the same SKU and store, the edited quantity is folded into it and the edited line is
        /// removed on the server. Example: line A holds 2 of SKU X, and line B is edited from Y to
        /// X with 1; A ends with 3 and B is gone.
        /// </summary>
        private async Task<Bag> EditBagItemLoggedIn(BagItem bagItem)
        {
            // The not-available exception is kept and its alert awaited after the try/catch.
            // errorLevel 1 marks that case; 0 means no alert.
            object exception = null;
            var errorLevel = 0;

            try
            {
                if (bagItem.IsGift)
                {
                    //gift items cannot be merged because gwpchoice promo id is not serialized to gwpLineItem on GET
                    return await OcapiApi.EditItem(bagItem, MyBag.BagId);
                }

                var matchingLocalItem = MyBag.Items.FirstOrDefault(x => x.Id != bagItem.Id && BagItemsAreSame(x, bagItem));
                if (matchingLocalItem == null)
                {
                    var editedBag = await OcapiApi.EditItem(bagItem, MyBag.BagId);
                    return await UpdateStores(editedBag);
                }
                else
                {
                    // The local matching line is changed before the server calls, so it keeps the
                    // summed quantity even if a call then fails.
                    matchingLocalItem.Quantity += bagItem.Quantity;
                    await OcapiApi.EditItem(matchingLocalItem, MyBag.BagId);
                    return await OcapiApi.RemoveFromShoppingBag(bagItem, MyBag.BagId);
                }
            }
            catch (ProductNotAvailableException e)
            {
                exception = e;
                errorLevel = 1;
            }
            catch (Exception e)
            {
                Logging.LogError("Error editing bag item " + bagItem.SkuCode, e);
            }

            switch (errorLevel)
            {
                case 1:
                    var productNotAvailableException = (ProductNotAvailableException)exception;
                    await AlertService.DisplayAlertAsync(productNotAvailableException.Message);
                    break;
            }

            // Reached only after an exception. The full server bag is fetched so the caller
            // updates MyBag from the server's current state.
            return await GetServerBag();
        }

        /// <summary>
        /// Folds duplicates offline. After the edit, if the line now matches others, the first
        /// matching line in bag order gets the sum of all matching quantities and the others are
        /// dropped. Example: [X×2, Y×1] with Y edited to X×1 becomes [X×3].
        /// </summary>
        private async Task EditBagItemNotLoggedIn(BagItem bagItem, BagItem existingItem)
        {
            EditLocalItem(existingItem, bagItem);

            // A count above 1 means the edited line now matches at least one other line; a count
            // of 1 is just the edited line itself.
            List<BagItem> duplicateItems = MyBag.Items.Where(x => BagItemsAreSame(x, bagItem)).ToList();

            var foundFirst = 0;
            if (duplicateItems.Count > 1)
            {
                foreach (BagItem item in MyBag.Items)
                {
                    if (foundFirst == 0 && item.SkuCode == duplicateItems[0].SkuCode)
                    {
                        item.Quantity = MyBag.Items.Where(x => BagItemsAreSame(x, item))
                            .Sum(x => x.Quantity);
                        duplicateItems.Remove(item);
                        foundFirst += 1;
                    }
                    else if (foundFirst > 0 && item.SkuCode == duplicateItems[0].SkuCode)
                    {
                        foundFirst += 1;
                        continue;
                    }
                }

                // Drops the matches still listed in duplicateItems. The first line, which holds
                // the summed quantity, was taken out of that list inside the loop and so stays.
                MyBag.Items = MyBag.Items.Except(duplicateItems).ToList();
            }

            await SaveBagToCache();
        }

        /// <summary>
        /// Copies SKU, price and quantity onto the found line; Store and Id stay as they were. When
        /// no line was found, nothing changes, and the duplicate check that follows runs on the
        /// unchanged bag.
        /// </summary>
        private void EditLocalItem(BagItem existingItem, BagItem bagItem)
        {
            if (existingItem != null)
            {
                existingItem.SkuCode = bagItem.SkuCode;
                existingItem.Price = bagItem.Price;
                existingItem.Quantity = bagItem.Quantity;
            }
        }

        public IEnumerable<BagItem> GetBagItems()
        {
            return MyBag.Items;
        }

        /// <summary>
        /// Counts units, not lines: 2 of one SKU and 1 of another give 3.
        /// </summary>
        public int GetBagItemsQuantity()
        {
            return MyBag.Items.Sum(i => i.Quantity);
        }

        public bool IsBagEmpty()
        {
            return MyBag.IsEmpty;
        }

        public async Task CheckOut()
        {
            await CheckoutPageFlowManager.StartCheckoutFlow();
        }

        /// <summary>
        /// The email is set on the server only for a user with a token. Otherwise the given bag
        /// comes back unchanged.
        /// </summary>
        public async Task<Bag> AddCustomerEmail(Bag serverBag)
        {
            var user = await UserMgr.GetUser(false);
            if (user?.Token != null)
            {
                serverBag = await OcapiApi.AddCustomerEmail(user.Email, MyBag.BagId);
            }

            return serverBag;
        }

        public async Task<Bag> GetServerBag()
        {
            return await OcapiApi.GetShoppingBag(null);
        }

        /// <summary>
        /// Builds new BagItem objects so the cached bag does not share line objects with MyBag;
        /// Store is still shared by reference. Fields not listed here, such as GWPLineItem and
        /// PromotionIds, are not carried into the copy.
        /// </summary>
        private List<BagItem> DeepCopyBagItems(IEnumerable<BagItem> itemsToCopy)
        {
            return itemsToCopy.Select(i => new BagItem
            {
                Id = i.Id,
                ProductName = i.ProductName,
                SkuCode = i.SkuCode,
                Quantity = i.Quantity,
                IsGift = i.IsGift,
                Price = i.Price,
                Store = i.Store,
                ShipmentId = i.ShipmentId
            }).ToList();
        }

        /// <summary>
        /// Runs after login, reconciling the bag saved under the user's key with the server bag.
        /// Quantities take the larger side. The local bag is pushed when it has more lines, a
        /// larger quantity or a line the server lacks. The finally block always sends
        /// BAG_MERGED_EVENT and releases the semaphore, even on failure.
        /// </summary>
        public async Task MergeBag()
        {
            await _semaphore.WaitAsync();
            // Timing starts after the semaphore is acquired, so the logged time leaves out any
            // wait behind another merge.
            var start = DateTime.Now;
            try
            {
                MyBag = await GetBagFromCache();

                if (await UserMgr.IsLoggedIn())
                {
                    var serverBag = await GetServerBag();

                    MyBag.BagId = serverBag.BagId;

                    // Shipping, payment and billing managers are initialized before the merge
                    // steps that read their state.
                    await ShippingManager.Initialize();
                    await PaymentMgr.Initialize();
                    await BillingMgr.Initialize();

                    // Having more local lines than server lines already forces a push, before any
                    // line is compared.
                    var needToPushToServer = MyBag.Items.Count() > serverBag.Items.Count();
                    foreach (var serverBagItem in serverBag.Items)
                    {
                        var localItem = MyBag.Items
                            .FirstOrDefault(x => BagItemsAreSame(x, serverBagItem));

                        if (localItem != null)
                        {
                            // Example: server 3, local 1 gives local 3, so the later push cannot
                            // lower the server. Server 1, local 3 marks a push.
                            if (serverBagItem.Quantity > localItem.Quantity)
                            {
                                localItem.Quantity = serverBagItem.Quantity;
                            }
                            else if (serverBagItem.Quantity < localItem.Quantity)
                            {
                                needToPushToServer = true;
                            }
                        }
                    }

                    // Any local line the server lacks, such as one added as a guest, forces a
                    // push.
                    foreach (var localItem in MyBag.Items)
                    {
                        var serverBagMatch = serverBag.Items.FirstOrDefault(i => BagItemsAreSame(i, localItem));
                        if (serverBagMatch == null)
                        {
                            needToPushToServer = true;
                        }
                    }

                    // The stock check runs before the push, so out-of-stock pickup lines are
                    // removed from MyBag and not sent.
                    serverBag = await CheckForBOPISItemsOutOfStock(serverBag);
                    if (needToPushToServer)
                    {
                        serverBag = await SaveToServerBagItems(serverBag);
                    }

                    serverBag = await CheckPlatformType(serverBag);
                    serverBag = await CheckForExpiredGwp(serverBag);
                    serverBag = await CheckForGWPChoiceItem(serverBag);
                    serverBag = await CheckForFreeItems(serverBag);
                    serverBag = await CheckForGiftCards(serverBag);
                    serverBag = await MergeShipments(serverBag, MyBag.Shipments);
                    serverBag = await UpdateStores(serverBag);
                    await UpdateBag(serverBag);

                    // The change event is sent only on the logged-in path. The merged event in the
                    // finally block is sent in every case.
                    MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
                }
            }
            finally
            {
                MessagingCenter.Send(this, Messages.BAG_MERGED_EVENT);
                var time = DateTime.Now - start;
                Logging.Log($"Bag merge time: {time}");
                _semaphore.Release();
            }
        }

        /// <summary>
        /// The method is set before the address, and each step updates MyBag on its own, so a
        /// failing address step leaves the new method in place.
        /// </summary>
        public async Task SetShipment(Shipment shipment)
        {
            await SelectShippingMethod(shipment.ShippingMethod);
            await SetShippingAddress(shipment.ShippingAddress);
        }

        /// <summary>
        /// Errors are logged and swallowed; in that case no change event is sent.
        /// </summary>
        public async Task SelectShippingMethod(ShippingMethod shippingMethod)
        {
            try
            {
                var bag = await SetShippingMethod(shippingMethod);
                await UpdateBag(bag);
                MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
            }
            catch (Exception e)
            {
                Logging.LogError("Unable t select shipping method", e);
            }
        }

        /// <summary>
        /// Only the local bag and its cache are cleared; nothing is sent to the server.
        /// </summary>
        public async Task ClearShipping()
        {
            MyBag.Shipments.Clear();
            MyBag.BillingAddress = null;
            await SaveBagToCache();
        }

        /// <summary>
        /// Pickup bags and collect-point shipments keep their address. The cache is saved whenever
        /// a non-pickup bag has a default shipment, even when the address stays.
        /// </summary>
        public async Task ClearShippingAddress()
        {
            if (!MyBag.IsBopisBag && DefaultShipment != null)
            {
                if (!HasCollectPoint)
                    DefaultShipment.ShippingAddress = null;
                await SaveBagToCache();
            }
        }

        /// <summary>
        /// If the server rejects the address, the current server bag is fetched and used instead.
        /// When the resulting bag has no valid billing address, the shipping address is also sent
        /// as the billing address, and payments and gift cards are merged again. Errors in this
        /// outer part are logged, and MyBag is left as it was.
        /// </summary>
        public async Task SetShippingAddress(Address address)
        {
            try
            {
                Bag serverBag = MyBag;
                try
                {
                    serverBag = await OcapiApi.SetShippingAddress(address, MyBag.BagId, ShipmentId);
                }
                catch (Exception e)
                {
                    Logging.LogError("error setting shipping address", e);
                    serverBag = await OcapiApi.GetShoppingBag(null);
                }

                // A missing or invalid billing address on the server is filled from the shipping
                // address just set, so a bag with a shipping address also gets a billing address.
                if (serverBag.BillingAddress == null || !serverBag.BillingAddress.IsValid())
                {
                    serverBag = await OcapiApi.AddBillingAddress(address, MyBag.BagId);
                    serverBag = await MergePayments(serverBag);
                    serverBag = await GiftCardManager.UpdateGiftCards(serverBag);
                }

                await UpdateBag(serverBag);
            }
            catch (Exception e)
            {
                Logging.LogError("error setting shipping address", e);
            }
        }

        /// <summary>
        /// With no shipping address, the billing address stays local and null is returned.
        /// Otherwise it goes to the server only when it differs from the current one or the bag's
        /// tax is zero. In that case the updated server bag is returned; in the other cases the
        /// result is null.
        /// </summary>
        public async Task<Bag> SetBillingAddress(Address address)
        {
            if (ShippingAddress == null)
            {
                MyBag.BillingAddress = address;
                await SaveBagToCache();
                return null;
            }

            if (MyBag.BillingAddress == null || !MyBag.BillingAddress.Equals(address) || MyBag.Tax == decimal.Zero)
            {
                var serverBag = await OcapiApi.AddBillingAddress(address, MyBag.BagId);

                serverBag = await CheckPlatformType(serverBag);
                serverBag = await MergePayments(serverBag);

                await UpdateBag(serverBag);

                return serverBag;
            }

            return null;
        }

        /// <summary>
        /// Resends a stored billing address only if it is valid. Since the address equals itself,
        /// this reaches the server only while the bag's tax is zero.
        /// </summary>
        public async Task RefreshBillingAddress()
        {
            if (MyBag.BillingAddress != null && MyBag.BillingAddress.IsValid())
            {
                await SetBillingAddress(MyBag.BillingAddress);
            }
        }

        /// <summary>
        /// Keeps exactly one non-gift-card payment locally by replacing any earlier ones, while
        /// gift-card payments stay. A gift-card payment passed here is ignored; those go through
        /// AddGiftCard. Nothing is sent to the server.
        /// </summary>
        public async Task SetPayment(Payment payment)
        {
            if (payment.PaymentMethodId != PaymentMethod.GIFT_CARD)
            {
                MyBag.Payments.RemoveAll(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
                MyBag.Payments.Add(payment);
                await SaveBagToCache();
            }
        }

        /// <summary>
        /// Only the first payment with the same method is looked at, and it is removed only if its
        /// CustomerPaymentId also matches.
        /// </summary>
        public async Task RemovePayment(Payment payment)
        {
            var paymentToRemove = MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId.Equals(payment.PaymentMethodId));
            if (paymentToRemove != null && paymentToRemove.CustomerPaymentId == payment.CustomerPaymentId)
            {
                MyBag.Payments.Remove(paymentToRemove);
                await SaveBagToCache();
            }
        }

        /// <summary>
        /// Copies the server's fields into the existing MyBag rather than replacing the object.
        /// BagId and Payments therefore keep their local values. Shipments and ShippingItems are
        /// copied into new lists, so both must be non-null. The cache is saved at the end.
        /// </summary>
        public async Task UpdateBag(Bag bag)
        {
            MyBag.SubTotal = bag.SubTotal;
            MyBag.ShippingTotal = bag.ShippingTotal;
            MyBag.Tax = bag.Tax;
            MyBag.SalesTax = bag.SalesTax;
            MyBag.Total = bag.Total;
            MyBag.Shipments = bag.Shipments.ToList();
            MyBag.ShippingItems = bag.ShippingItems.ToList();
            MyBag.Rewards = bag.Rewards;
            MyBag.BillingAddress = bag.BillingAddress;
            MyBag.Coupons = bag.Coupons;
            MyBag.Promotions = bag.Promotions;
            MyBag.Items = bag.Items;
            MyBag.KlarnaSession = bag.KlarnaSession;
            MyBag.PlatformType = bag.PlatformType;
            MyBag.CustomerEmail = bag.CustomerEmail;
            MyBag.PhoneNumber = bag.PhoneNumber;

            await SaveBagToCache();
        }

        public bool HasCollectPoint => DefaultShipment?.ShippingMethod?.CollectPoint != null; 

        /// <summary>
        /// The platform type is set whenever the server bag is not marked "mobile" or has no phone.
        /// The phone comes from the user profile, falling back to the billing-address phone. A
        /// customer email is added when the local bag has none.
        /// </summary>
        public async Task<Bag> CheckPlatformType(Bag serverBag)
        {
            var user = await UserMgr.GetUser(false);
            if (serverBag.PlatformType != "mobile" || string.IsNullOrEmpty(serverBag.PhoneNumber))
            {
                var phone = string.IsNullOrEmpty(user.Phone) ? serverBag.BillingAddress?.Phone : user.Phone;
                serverBag = await OcapiApi.SetPlatformType(serverBag.BagId, phone);
            }

            if (string.IsNullOrEmpty(MyBag.CustomerEmail))
            {
                serverBag = await AddCustomerEmail(serverBag);
            }

            return serverBag;
        }

        /// <summary>
        /// Returns the customer id of a logged-in user, or the guest id when no one is logged in or
        /// the user has no CustomerId.
        /// </summary>
        private async Task<string> GetUserId()
        {
            if (await UserMgr.IsLoggedIn())
            {
                return (await UserMgr.GetUser(false))?.CustomerId ?? GUEST_USER_ID;
            }

            return GUEST_USER_ID;
        }

        /// <summary>
        /// Pushes each local line that the server lacks or holds in a smaller quantity. Each line
        /// is tried on its own: a stock error shows an alert and the loop continues with the next
        /// line.
        /// </summary>
        private async Task<Bag> SaveToServerBagItems(Bag serverBag)
        {
            foreach (var localItem in MyBag.Items)
            {
                try
                {
                    var serverBagItem = serverBag.Items.FirstOrDefault(i => BagItemsAreSame(i, localItem));
                    if (serverBagItem == null)
                    {
                        // If the server bag already has a pickup line, a missing local pickup line
                        // loses its store and is added as a shipped item instead.
                        if (localItem.Store != null && serverBag.Items.Any(i => i.Store?.Id != null))
                        {
                            localItem.Store = null;
                        }
                        serverBag = await AddBagItemToServer(localItem, serverBag);
                    }
                    else if (serverBagItem != null && localItem.Quantity > serverBagItem.Quantity)
                    {
                        // For a shipped line, AddBagItemToServer finds the existing server line
                        // and edits it to the local, larger absolute quantity.
                        serverBag = await AddBagItemToServer(localItem, serverBag);
                    }
                }
                catch (ProductNotAvailableException e)
                {
                    Logging.Log("not enough stock to add item");
                    await AlertService.DisplayAlertAsync(e.Message);
                }
                catch (Exception e)
                {
                    Logging.LogError("error merging item to server", e);
                }
            }

            return serverBag;
        }

        /// <summary>
        /// Out-of-stock pickup lines are collected first and removed afterwards, so MyBag.Items is
        /// not changed while it is being enumerated. Each one is removed from MyBag, and also from
        /// the server when the server has a matching line. Errors are logged, and the bag as it
        /// stood at that point is returned.
        /// </summary>
        private async Task<Bag> CheckForBOPISItemsOutOfStock(Bag serverBag)
        {
            try
            {
                var itemsToRemove = new List<BagItem>();
                foreach (var item in MyBag.Items)
                {
                    if (await IsBopisItemOutOfStock(item))
                    {
                        itemsToRemove.Add(item);
                    }
                }

                if (itemsToRemove.Any())
                {
                    foreach (var item in itemsToRemove)
                    {
                        MyBag.Items.Remove(item);
                        if (serverBag.Items.Any(i => BagItemsAreSame(i, item)))
                        {
                            serverBag = await OcapiApi.RemoveFromShoppingBag(item, serverBag.BagId);
                        }
                    }
                    MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
                }
            }
            catch (Exception e)
            {
                Logging.LogError("error checking for BOPIS items", e);
            }

            return serverBag;
        }

        /// <summary>
        /// Shipped items never count as out of stock here. A pickup item with no stock record
        /// counts as out of stock. Otherwise the item takes the returned store data, and if stock
        /// is below its quantity the quantity is lowered to the stock count. Example: quantity 5,
        /// stock 2 becomes quantity 2, and the method returns false.
        /// </summary>
        public async Task<bool> IsBopisItemOutOfStock(BagItem item)
        {
            if (item.Store == null)
            {
                return false;
            }

            var serverStore = await StoreManager.GetStoreStock(item.Store.Id, item.SkuCode);
            if (serverStore == null)
            {
                return true;
            }
            else
            {
                item.Store = serverStore;
            }

            var qtyInStock = serverStore.Qty;
            // A stock of 0 also takes this branch, which sets the quantity to 0 while the method
            // still returns false.
            if (qtyInStock < item.Quantity)
            {
                MyBag.Items.FirstOrDefault(i => i.SkuCode == item.SkuCode).Quantity = qtyInStock;
                item.Quantity = qtyInStock;
                await SaveBagToCache();
                MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
            }


            return false;
        }

        /// <summary>
        /// With a billing address, the payment goes to the server and then through MergePayments,
        /// which replaces MyBag.Payments with the server's list. Without one, the payment is only
        /// kept locally. The returned bag is not copied into MyBag, so totals stay as they were
        /// until the next update.
        /// </summary>
        public async Task<Payment> AddGiftCard(GiftCard giftCard)
        {
            // CreateGiftCardPayment has already lowered the card's Balance before any server call
            // is made.
            var payment = CreateGiftCardPayment(giftCard);

            try
            {
                if (MyBag.BillingAddress != null)
                {
                    var serverBag = await OcapiApi.AddPayment(payment, MyBag.BagId, payment.Amount);
                    serverBag = await MergePayments(serverBag);
                }
                else
                {
                    MyBag.Payments.Add(payment);
                }

                await SaveBagToCache();

                // Unlike other events here, this one is sent with Application.Current as the
                // sender.
                MessagingCenter.Send(Application.Current, Messages.DISCOUNT_APPLIED);
            }
            catch (Exception e)
            {
                Logging.LogError("error adding gift catd", e);
            }

            return payment;
        }

        /// <summary>
        /// Matches gift-card payments by card number. The server payment is deleted only when a
        /// billing address exists, in line with AddGiftCard, which only sends the payment to the
        /// server in that case.
        /// </summary>
        public async Task RemoveGiftCard(GiftCard giftCard)
        {
            var paymentToRemove = MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD && p.GiftCard.CardNumber.Equals(giftCard.CardNumber));
            if (paymentToRemove != null)
            {
                if (MyBag.BillingAddress != null)
                {
                    await OcapiApi.DeletePayment(paymentToRemove, MyBag.BagId);
                }

                MyBag.Payments.Remove(paymentToRemove);

                await GiftCardManager.UpdateGiftCards(MyBag);
                await SaveBagToCache();

                MessagingCenter.Send(giftCard, Messages.DISCOUNT_REMOVED);

            }
        }

        /// <summary>
        /// Takes a snapshot with ToList because RemoveGiftCard changes MyBag.Payments, which
        /// GiftCards reads. DISCOUNT_REMOVED is sent twice per card: once inside RemoveGiftCard
        /// with the GiftCard as sender, and once here with the discount as sender.
        /// </summary>
        public async Task RemoveAllGiftCards()
        {
            var giftCards = GiftCards.ToList();
            foreach (var gc in giftCards)
            {
                await RemoveGiftCard(gc.GiftCard);
                MessagingCenter.Send((Discount)gc, Messages.DISCOUNT_REMOVED);
            }
        }

        public async Task ApplyRewards()
        {
            var serverBag = await OcapiApi.ApplyRewards(MyBag.BagId);

            await UpdateBag(serverBag);
        }

        public async Task RemoveRewards()
        {
            var serverBag = await OcapiApi.RemoveRewards(MyBag.BagId);

            await UpdateBag(serverBag);
        }

        /// <summary>
        /// Returns the bag's coupon whose code matches, ignoring case, or null if the updated bag
        /// has none with that code.
        /// </summary>
        public async Task<DiscountCoupon> AddCoupon(DiscountCoupon coupon)
        {
            var serverBag = await OcapiApi.AddCouponToBag(coupon.Code, MyBag.BagId);

            serverBag = await GiftCardManager.UpdateGiftCards(serverBag);
            
            await UpdateBag(serverBag);

            return MyBag.Coupons.FirstOrDefault(c => c.Code.Equals(coupon.Code, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The local lookup compares codes with case-sensitive string Equals, while the server call
        /// uses the coupon's Id. The local removal is then replaced by the server's coupon list in
        /// UpdateBag.
        /// </summary>
        public async Task RemoveCoupon(DiscountCoupon coupon)
        {
            var couponToRemove = MyBag.Coupons.FirstOrDefault(d => d.Code.Equals(coupon.Code));
            if (couponToRemove != null)
            {
                MyBag.Coupons.Remove(couponToRemove);
                var serverBag = await OcapiApi.RemoveCouponFromBag(coupon.Id, MyBag.BagId);

                serverBag = await GiftCardManager.UpdateGiftCards(serverBag);

                await UpdateBag(serverBag);
            }
        }

        //Technically not storing ShoppingBag object, replacing with Bag
        private async Task SaveBagToCache()
        {
            // The cached copy leaves out gift lines, Total, ShippingItems, Promotions and
            // KlarnaSession. Failures are only logged, so callers are not told when a save is
            // missed.
            try
            {
                // The key follows the current login state. A save made right after login is
                // written under the user's key, not the guest key.
                var key = GetBagKey(await GetUserId());
                var bag = new Bag()
                {
                    BagId = MyBag.BagId,
                    Shipments = MyBag.Shipments?.ToList(),
                    ShippingTotal = MyBag.ShippingTotal,
                    Tax = MyBag.Tax,
                    SalesTax = MyBag.SalesTax,
                    SubTotal = MyBag.SubTotal,
                    Payments = MyBag.Payments.ToList(),
                    Rewards = MyBag.Rewards,
                    Coupons = MyBag.Coupons,
                    Items = DeepCopyBagItems(MyBag.Items.Where(i => !i.IsGift)),
                    BillingAddress = MyBag.BillingAddress,
                    PlatformType = MyBag.PlatformType,
                    CustomerEmail = MyBag.CustomerEmail,
                    PhoneNumber = MyBag.PhoneNumber
                };

                await UserCache.InsertObject(key, bag, BAG_ITEM_CACHE_EXPIRATION);
            }
            catch (Exception e)
            {
                Logging.LogError("Error saving bag to cache", e);
            }
        }

        //Technically not storing ShoppingBag object, replacing with Bag
        private async Task<Bag> GetBagFromCache()
        {
            // Reads the bag under the key for the current user and region, creating an empty Bag
            // when nothing is cached.
            var userId = await GetUserId();
            var bagKey = GetBagKey(userId);

            return await UserCache.GetOrCreateObject(bagKey, () => new Bag(), DateTimeOffset.Now.Add(BAG_ITEM_CACHE_EXPIRATION));
        }

        /// <summary>
        /// The local line is found by SKU and store. When nothing matches, nothing happens, and no
        /// event is sent. Logged in, a failed server removal falls back to a fresh server bag,
        /// which is then updated like a normal result.
        /// </summary>
        public async Task RemoveFromBag(BagItem item)
        {
            var itemToRemove = MyBag.Items.FirstOrDefault(i => BagItemsAreSame(i, item));
            if (itemToRemove != null)
            {
                if (await UserMgr.IsLoggedIn())
                {
                    var serverBag = await RemoveFromServerBag(itemToRemove);
                    serverBag = await GiftCardManager.UpdateGiftCards(serverBag);
                    serverBag = await MergeShipments(serverBag, MyBag.Shipments);
                    serverBag = await UpdateStores(serverBag);

                    await UpdateBag(serverBag);
                }
                else
                {
                    MyBag.Items.Remove(itemToRemove);
                    await SaveBagToCache();
                }

                MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
            }
        }

        /// <summary>
        /// Removes every line with this SKU, whatever its store, and only from the local bag and
        /// cache.
        /// </summary>
        public async Task RemoveFromLocalBag(string skuCode)
        {
            var skus = MyBag.Items.Where((x) => (skuCode == x.SkuCode));

            MyBag.Items = MyBag.Items.Except(skus).ToList();
            await SaveBagToCache();
            MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
        }
       

        /// <summary>
        /// Deletes on the server each non-gift-card payment whose Id differs from paymentId. With
        /// null, every such payment that has an Id is deleted. MyBag is not updated.
        /// </summary>
        public async Task ClearPayments(string paymentId = null)
        {
            var serverBag = await OcapiApi.GetShoppingBag(null);

            foreach (var payment in serverBag.Payments.Where(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD && p.Id != paymentId))
            {
                await OcapiApi.DeletePayment(payment, MyBag.BagId);
            }
        }

        public Shipment DefaultShipment => GetDefaultShipment(MyBag);

        /// <summary>
        /// A single shipment is the default even if it is a store pickup. With several, the default
        /// is the first one that has a non-pickup method, or null if there is none.
        /// </summary>
        public Shipment GetDefaultShipment(Bag bag)
        {
            if (bag.Shipments == null || !bag.Shipments.Any())
            {
                return null;
            }

            if (bag.Shipments.Count == 1)
            {
                return bag.Shipments.First();
            }

            return bag.Shipments?.FirstOrDefault(s => s.ShippingMethod != null && !s.ShippingMethod.IsStorePickup);
        }


        /// <summary>
        /// Returns the discounts of the shipping item tied to the default shipment. The list is
        /// empty when there is no default shipment, no matching item or no discounts.
        /// </summary>
        public List<DiscountShipping> ShippingDiscounts =>
            (DefaultShipment == null ? null : MyBag.ShippingItems?.FirstOrDefault(si => si.ShipmentId.Equals(DefaultShipment.Id)))?.Discounts ??
            new List<DiscountShipping>();

        public Address ShippingAddress => DefaultShipment?.ShippingAddress;

        /// <summary>
        /// Falls back to subtotal plus shipping when Total is zero, subtracts applied gift cards
        /// and never goes below zero. Example: Total 0, SubTotal 50, shipping 5 and gift cards 60
        /// give max(-5, 0) = 0.
        /// </summary>
        public decimal GrandTotal => 
            Math.Max((MyBag.Total == decimal.Zero ? MyBag.SubTotal + MyBag.ShippingTotal : MyBag.Total) - GiftCards.Sum(gc => gc.Amount), decimal.Zero);

        /// <summary>
        /// The amount is the smaller of the card balance and what remains after the gift cards
        /// already applied, measured against the larger of Total and SubTotal. The card's Balance
        /// is lowered by that amount. Example: Total 80, SubTotal 75, 30 already applied and a
        /// balance of 100 give 50, leaving a balance of 50.
        /// </summary>
        public Payment CreateGiftCardPayment(GiftCard giftCard)
        {
            var giftCardTotal = GiftCards.Sum(gc => gc.Amount);
            var paymentAmount = Math.Max(MyBag.Total, MyBag.SubTotal) - giftCardTotal;

            paymentAmount = Math.Min(giftCard.Balance, paymentAmount);
            giftCard.Balance -= paymentAmount;

            return new Payment
            {
                PaymentMethodId = PaymentMethod.GIFT_CARD,
                Id = giftCard.CardNumber,
                Amount = paymentAmount,
                GiftCard = giftCard
            };
        }

        /// <summary>
        /// Unlike GrandTotal, this uses Total with no fallback and no floor at zero.
        /// </summary>
        public decimal PaymentAmount => MyBag.Total - GiftCards.Sum(gc => gc.Amount);

        /// <summary>
        /// The key joins user and region, so each user keeps a separate bag per region, for example
        /// "BAG/GUEST_USER/" followed by the region code.
        /// </summary>
        private string GetBagKey(string userId)
        {
            return "BAG/" + userId + "/" + RegionMgr.GetRegionCode();
        }

        /// <summary>
        /// Saves the in-memory guest bag under the now logged-in user's key, drops the guest entry
        /// so a later guest starts empty, then merges with the server. Being async void, it keeps
        /// all work inside try/catch, since an escaping exception would not reach the event's
        /// raiser.
        /// </summary>
        private async void OnUserLoggedIn(object sender, AuthEventArgs args)
        {
            try
            {
                await SaveBagToCache();

                await UserCache.Invalidate(GetBagKey(GUEST_USER_ID));
                await MergeBag();
            }
            catch (Exception e)
            {
                Logging.LogError("Unable to add messaging tags ;for current bag.", e);
            }
        }

        /// <summary>
        /// After logout, GetUserId returns the guest id, so this loads the guest entry. That entry
        /// is normally a new empty Bag, because login invalidated it.
        /// </summary>
        private async void OnUserLoggedOut(object sender, AuthEventArgs args)
        {
            MyBag = await GetBagFromCache();
            MessagingCenter.Send(this, Messages.BAG_CHANGED_EVENT);
        }

        /// <summary>
        /// Uses the first shipment that is not a store pickup or has no method yet. If there is
        /// none, a new shipment with this method is added.
        /// </summary>
        private async Task<Bag> SetShippingMethod(ShippingMethod shippingMethod)
        {
            var shipment = MyBag.Shipments.FirstOrDefault(s => s.ShippingMethod == null || !s.ShippingMethod.IsStorePickup);
            if (shipment == null)
            {
                return await OcapiApi.AddShipment(shippingMethod.Id, MyBag.BagId, null);
            }

            return await OcapiApi.SetShippingMethod(shippingMethod, MyBag.BagId, shipment.Id);
        }

        /// <summary>
        /// Cleanses the server shipments first. Then, when the local "me" shipment has a non-pickup
        /// method, that method and address are restored on the server's "me". The method is sent
        /// only when the server's "me" has none. The address is sent only when the server's address
        /// is not valid.
        /// </summary>
        private async Task<Bag> MergeShipments(Bag serverBag, IEnumerable<Shipment> shipments)
        {
            var cleanser = new ShipmentCleanser(serverBag);
            serverBag = await cleanser.Cleanse();

            var defaultShipment = shipments.FirstOrDefault(s => s.Id == "me");
            var serverDefaultShipment = serverBag.Shipments?.FirstOrDefault(s => s.Id == "me");

            if (defaultShipment?.ShippingMethod != null && !defaultShipment.ShippingMethod.IsStorePickup)
            {
                if (serverDefaultShipment?.ShippingMethod == null)
                {
                    serverBag = await OcapiApi.SetShippingMethod(defaultShipment.ShippingMethod, serverBag.BagId, "me");
                }

                var serverHasValidAddress = ShipmentHasValidAddress(serverDefaultShipment);
                if (!serverHasValidAddress)
                {
                    var localHasValidAddress = ShipmentHasValidAddress(defaultShipment);
                    if (defaultShipment.ShippingAddress == null || !localHasValidAddress)
                    {
                        // Falls back to the first saved address. With no saved addresses this sets
                        // null, and then no address is sent.
                        defaultShipment.ShippingAddress = AddressManager.Addresses.FirstOrDefault();
                    }

                    if (defaultShipment?.ShippingAddress != null && !serverHasValidAddress)
                    {
                        serverBag = await OcapiApi.SetShippingAddress(defaultShipment.ShippingAddress, serverBag.BagId, "me");
                    }

                }

            }

            return serverBag;
        }

        /// <summary>
        /// An address counts as valid when it equals one of the user's saved addresses, or when the
        /// shipment is local or store pickup, which needs no address. A null shipment counts as
        /// invalid.
        /// </summary>
        private static bool ShipmentHasValidAddress(Shipment shipment)
        {
            return (!(shipment?.ShippingAddress == null || !AddressManager.Addresses.Any(a => a.Equals(shipment.ShippingAddress)))
                || (shipment?.ShippingMethod != null && (shipment.ShippingMethod.IsLocalPickup || shipment.ShippingMethod.IsStorePickup)));
        }

        /// <summary>
        /// Handles three cases. If the server has no valid billing address but "me" has a valid
        /// saved shipping address, that address is sent as billing. If the server billing address
        /// is invalid or not saved, it is cleared on the returned bag only. Otherwise any local
        /// billing address replaces the server's on the returned bag.
        /// </summary>
        private async Task<Bag> MergeBillingAddress(Bag serverBag)
        {
            var serverDefaultShipment = serverBag.Shipments?.FirstOrDefault(s => s.Id == "me");

            if (
                (serverBag.BillingAddress == null || !serverBag.BillingAddress.IsValid())
                && serverDefaultShipment?.ShippingAddress != null 
                && serverDefaultShipment.ShippingAddress.IsValid()
                && AddressManager.Addresses.Any(a => a.Equals(serverDefaultShipment.ShippingAddress)))
            {
                return await OcapiApi.AddBillingAddress(serverDefaultShipment.ShippingAddress, serverBag.BagId);
            }
            else if (
                serverBag.BillingAddress != null
                && (!serverBag.BillingAddress.IsValid() || !AddressManager.Addresses.Any(a => a.Equals(serverBag.BillingAddress)))
               )
            {
                serverBag.BillingAddress = null;
            }
            else if (MyBag.BillingAddress != null)
            {
                serverBag.BillingAddress = MyBag.BillingAddress;
            }

            return serverBag;
        }

        /// <summary>
        /// Payments are reconciled only when a billing address exists. Gift cards are merged and
        /// updated, payments BillingMgr rejects are dropped, and a single non-gift-card payment is
        /// chosen. The result also replaces MyBag.Payments. Without a billing address only gift
        /// cards are updated, and MyBag.Payments is left untouched.
        /// </summary>
        private async Task<Bag> MergePayments(Bag serverBag)
        {
            if (serverBag.BillingAddress != null)
            {
                serverBag = await GiftCardManager.MergeGiftCards(serverBag);
                serverBag = await GiftCardManager.UpdateGiftCards(serverBag);
                // remove invalid payment methods
                serverBag.Payments = serverBag.Payments.Where(p => BillingMgr.IsValid(p.PaymentMethodId, serverBag)).ToList();

                // set the server payment method to the local one if compatible with bag
                var payment = MyBag.Payments.FirstOrDefault(p => p.PaymentMethodId != PaymentMethod.GIFT_CARD);
                // A valid local payment takes priority over the server's. Failing that, a server
                // credit card is swapped for the PaymentMgr card with the same number, if there is
                // one; otherwise the server payments remain.
                if (payment != null && BillingMgr.IsValid(payment.PaymentMethodId, serverBag))
                {
                    serverBag.Payments = serverBag.Payments.Where(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD).ToList();
                    serverBag.Payments.Add(payment);
                }
                else
                {
                    var serverCreditCard = serverBag.Payments.FirstOrDefault(p => p.PaymentMethodId == PaymentMethod.CREDIT_CARD);
                    if (serverCreditCard != null)
                    {
                        var localMatchingCreditCard =
                            PaymentMgr.Payments.FirstOrDefault(p => p.PaymentCard.Number == serverCreditCard.PaymentCard.Number);
                        if (localMatchingCreditCard != null)
                        {
                            serverBag.Payments = serverBag.Payments.Where(p => p.PaymentMethodId == PaymentMethod.GIFT_CARD).ToList();
                            serverBag.Payments.Add(localMatchingCreditCard);
                        }
                    }
                }

                MyBag.Payments = serverBag.Payments.ToList();
            }
            else
            {
                serverBag = await GiftCardManager.UpdateGiftCards(serverBag);
            }

            return serverBag;
        }

        /// <summary>
        /// Fills in store details for lines that carry a store id but no name, looking up one store
        /// per such line in turn.
        /// </summary>
        private async Task<Bag> UpdateStores(Bag serverBag)
        {
            foreach (var bi in serverBag.Items)
            {
                if (bi.Store?.Name == null && bi.Store?.Id != null)
                {
                    bi.Store = await StoreManager.GetStore(bi.Store.Id);
                }
            }

            return serverBag;
        }

        /// <summary>
        /// For each choice SKU of each GWP line item on the server bag, adds that SKU with quantity
        /// 1 when no line refers to any of the bag's GWP line items. The check is repeated against
        /// each returned bag. Once a returned line shows its GWP link, the remaining choices are
        /// skipped.
        /// </summary>
        private async Task<Bag> CheckForGWPChoiceItem(Bag serverBag)
        {
            foreach (var gwp in serverBag.GWPLineItems)
            {
                // Customer has sku codes to multiple gwp lineitems in their bag
                foreach (var gwpChoice in gwp.GWPChoiceItems)
                {
                    if (gwpChoice != null)
                    {
                        var giftItemMatchesChosenGWP = serverBag.Items
                            .Any(i => !string.IsNullOrEmpty(i.GWPLineItem?.Id) &&
                                      serverBag.GWPLineItems.Any(gli => gli.Id == i.GWPLineItem.Id));
                        if(!giftItemMatchesChosenGWP)
                        {
                            var gwpItem = new BagItem
                            {
                                SkuCode = gwpChoice,
                                GWPLineItem = gwp,
                                Quantity = 1
                            };

                            serverBag = await TryAddGwpItem(gwpItem, serverBag);
                        }
                    }
                }
            }

            return serverBag;
        }

        private async Task<Bag> TryAddGwpItem(BagItem gwpItem, Bag serverBag)
        {
            try
            {
                return await AddBagItemToServer(gwpItem, serverBag);
            }
            catch (Exception e)
            {
                Logging.LogError("Error adding GGWP item " + gwpItem.SkuCode + " to bag", e);
            }

            return serverBag;
        }

        /// <summary>
        /// Removes from the server bag any zero-price line that is not a gift.
        /// </summary>
        private async Task<Bag> CheckForFreeItems(Bag serverBag)
        {
            return await RemoveItemsFromBag(serverBag, i => (i.Price == decimal.Zero && !i.IsGift));
        }

        private async Task<Bag> CheckForGiftCards(Bag serverBag)
        {
            return await RemoveItemsFromBag(serverBag, i => i.IsGiftCard);
        }

        /// <summary>
        /// Rewards applied to the bag are removed on the server when the user has no loyalty coupon
        /// expiring after today. Errors are logged and the given bag is kept.
        /// </summary>
        private async Task<Bag> CheckForExpiredRewards(Bag serverBag)
        {
            if (serverBag.Rewards != null && serverBag.Rewards.Amount > decimal.Zero)
            {
                try
                {
                    var user = await UserMgr.GetUser(false);
                    if (user.LoyaltyData?.AwardAccount?.Coupons == null ||
                        !user.LoyaltyData.AwardAccount.Coupons.Any(c => c.ExpirationDate > DateTime.Today))
                    {
                        return await OcapiApi.RemoveRewards(serverBag.BagId);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("Error removing rewards", e);
                }
            }

            return serverBag;
        }

        /// <summary>
        /// Removes one matching line at a time and tests the predicate again on each returned bag.
        /// The loop stops only when the server bag has no matching lines left.
        /// </summary>
        private async Task<Bag> RemoveItemsFromBag(Bag serverBag, Func<BagItem, bool> pred)
        {
            var itemsToRemove = serverBag.Items.Where(pred).ToList();
            while (itemsToRemove.Any())
            {
                serverBag = await OcapiApi.RemoveFromShoppingBag(itemsToRemove.First(), MyBag.BagId);
                itemsToRemove = serverBag.Items.Where(pred).ToList();
            }

            return serverBag;
        }

        /// <summary>
        /// A gift line is kept when any of its promotions exists and is active now; a default
        /// StartDate or EndDate counts as open-ended. Lines with no active promotion are removed,
        /// including lines with no promotion ids, and each failure is logged per line.
        /// </summary>
        private async Task<Bag> CheckForExpiredGwp(Bag serverBag)
        {
            var giftItems = serverBag.Items.Where(i => i.IsGift).ToList();
            foreach (var giftItem in giftItems)
            {
                var hasValidPromo = false;
                foreach (var promoId in giftItem.PromotionIds)
                {
                    var promo = await PromotionsManager.GetPromotion(promoId, false);
                    if (promo != null && (promo.StartDate == default(DateTime) || DateTime.Now >= promo.StartDate) &&
                        (promo.EndDate == default(DateTime) || DateTime.Now <= promo.EndDate))
                    {
                        hasValidPromo = true;
                        break;
                    }
                }

                if (!hasValidPromo)
                {
                    try
                    {
                        serverBag = await OcapiApi.RemoveFromShoppingBag(giftItem, serverBag.BagId);
                    }
                    catch (Exception e)
                    {
                        Logging.LogError("Error removing gwp bag item " + giftItem.SkuCode + " with no valid promo", e);
                    }
                }
            }

            return serverBag;
        }

        /// <summary>
        /// If the removal fails, the current server bag is fetched, so the caller still gets a bag
        /// to merge.
        /// </summary>
        private async Task<Bag> RemoveFromServerBag(BagItem itemToRemove)
        {
            try
            {
                return await OcapiApi.RemoveFromShoppingBag(itemToRemove, MyBag.BagId);
            }
            catch (Exception e)
            {
                Logging.LogError("Error removing item from server bag", e);
                return await OcapiApi.GetShoppingBag(null);
            }
        }

        /// <summary>
        /// Id of the default shipment, or "me" when there is none; used by SetShippingAddress.
        /// </summary>
        private string ShipmentId => DefaultShipment?.Id ?? "me";
    }
}
