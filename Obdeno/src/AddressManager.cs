/*
 * Keeps a static cache of the current customer's addresses and sends every add, update and delete
 * through the shop API. After each successful call it reloads the cache from the API. Refresh
 * swaps in a new list that holds only entries whose IsValid() is true, and Addresses also hides
 * entries whose StateProvince is not one of RegionMgr's state abbreviations. IsValid and
 * IsPOBoxAddress check an address against the cache and, when the feature flag is on, against the
 * verification API. Initialize fills the cache for a logged-in user and hooks LoggedIn so that
 * each later login fills it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public static class AddressManager
    {
        /// <summary>
        /// Refresh replaces this list as a whole instead of editing it. It stays empty until a
        /// refresh succeeds, so the duplicate checks find nothing before then.
        /// </summary>
        private static List<Address> _addresses = new List<Address>();
        /// <summary>
        /// Each of these resolves from AppContainer on every access instead of being stored.
        /// </summary>
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        private static IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private static IAddressVerificationApi AddressVerificationApi => AppContainer.Resolve<IAddressVerificationApi>();

        public static async Task Initialize()
        {
            // Removed first, so the handler is added once however often Initialize runs (each
            // login calls it again).
            UserMgr.LoggedIn -= OnUserLoggedIn;
            UserMgr.LoggedIn += OnUserLoggedIn;

            // A failed login check or fetch is only logged, so Initialize still completes and the
            // cache keeps its earlier contents.
            try
            {
                var isLoggedIn = await UserMgr.IsLoggedIn();
                if (isLoggedIn)
                {
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Error fetching addresses", ex);
            }
        }

        /// <summary>
        /// Returns the instance it was given whether the API call ran, was skipped or failed, so
        /// the result does not tell the caller which happened. GetCustomerId is outside the try, so
        /// a failure there reaches the caller.
        /// </summary>
        public static async Task<Address> AddAddress(Address address)
        {
            var customerId = await GetCustomerId();

            // Checked against the unfiltered cache, so an equal address that the state filter
            // hides from Addresses still prevents the call.
            var exists = _addresses.Any(a => a.Equals(address));
            if (!exists)
            {
                try
                {
                    await OcapiApi.AddAddress(address, customerId);
                    await Refresh();
                }
                catch (Exception ex)
                {
                    Logging.LogError("Error adding address", ex);
                }
            }

            return address;
        }

        /// <summary>
        /// Errors are logged and swallowed, and the cache is refreshed only when the API call
        /// succeeds.
        /// </summary>
        public static async Task UpdateAddress(Address address)
        {
            try
            {
                var customerId = await GetCustomerId();
                await OcapiApi.UpdateAddress(address, customerId);
                await Refresh();
            }
            catch (Exception ex)
            {
                Logging.LogError("Error updating address", ex);
            }
        }

        public static async Task DeleteAddress(Address address)
        {
            try
            {
                var customerId = await GetCustomerId();
                await OcapiApi.DeleteAddress(address.Id, customerId);
                await Refresh();
            }
            catch (Exception ex)
            {
                Logging.LogError("Error deleting address", ex);
            }
        }

        public static IEnumerable<Address> Addresses
        {
            get
            {
                // Evaluated lazily on each enumeration, with GetStates called for every address.
                // For example, if the states are CA and NY, a stored TX address stays in the cache
                // but is not yielded here.
                return _addresses.Where(a => RegionMgr.GetStates().Any(s => s.Abbreviation == a.StateProvince));
            }
        }

        public static bool HasAddresses(Address address)
        {
            // Uses the state-filtered view, unlike the duplicate checks in AddAddress and IsValid.
            return Addresses.Any(a => a.Equals(address));
        }

        /// <summary>
        /// For a new address (isEditing false), a cached entry with the same Id or an equal address
        /// shows an alert and returns IsValid false. Otherwise, with the flag off the address
        /// counts as valid. With the flag on, the API result is returned, and if it is invalid, the
        /// user's answer to the confirmation becomes UseAnyways.
        /// </summary>
        public static async Task<AddressVerificationResult> IsValid(Address address, bool isEditing)
        {
            if (!isEditing)
            {
                var existsWithId = _addresses.Any(a => a.Id == address.Id);
                if (existsWithId)
                {
                    await AlertService.DisplayAlertAsync(LocalizationService.GetText("AnAddressWithThisId"));
                    return new AddressVerificationResult { IsValid = false, UseAnyways = false };
                }
                else
                {
                    var exists = _addresses.Any(a => a.Equals(address));
                    if (exists)
                    {
                        await AlertService.DisplayAlertAsync(LocalizationService.GetText("AddressAlreadyExists"));
                        return new AddressVerificationResult { IsValid = false, UseAnyways = false };
                    }
                }
            }

            if (FeatureFlagManager.IsUsingAddressVerification)
            {
                var result = await AddressVerificationApi.VerifyAddress(address);
                if (!result.IsValid)
                {
                    // Match codes S and D get the street-name message. Any other code, null
                    // included, gets the general one.
                    var message = GetMessageFromCode(result.MatchCode);
                    result.UseAnyways = await AlertService.DisplayConfirmationAsync(message, null,
                        LocalizationService.GetText("UseThisAddress"), LocalizationService.GetText("Cancel"));
                }
                return result;
            }

            return new AddressVerificationResult { IsValid = true, UseAnyways = false };
        }

        public static async Task<bool> IsPOBoxAddress(Address address)
        {
            // An empty street returns false without calling the API.
            if (FeatureFlagManager.IsUsingAddressVerification && !string.IsNullOrEmpty(address.StreetAddress))
            {
                var result = await AddressVerificationApi.VerifyAddress(address);
                return result.IsPOBox;
            }

            return false;
        }

        /// <summary>
        /// Matches each incoming address by Id against the filtered view. A differing match is
        /// updated, a missing one is added and an equal one is left alone. Each update or add
        /// refreshes the cache, so later iterations see the new list.
        /// </summary>
        public static async Task SyncAddresses(IEnumerable<Address> addresses)
        {
            foreach (var address in addresses)
            {
                var existingAddress = Addresses.FirstOrDefault(a => a.Id == address.Id);
                if (existingAddress != null)
                {
                    if (!address.Equals(existingAddress))
                    {
                        await UpdateAddress(address);
                    }
                }
                else
                {
                    await AddAddress(address);
                }
            }
        }

        private static string GetMessageFromCode(string code)
        {
            string message;

            switch(code)
            {
                case "S":
                case "D":
                    message = LocalizationService.GetText("TheStreetName");
                    break;
                default:
                    message = LocalizationService.GetText("TheAddressProvided");
                    break;
            }

            return message;
        }

        private static async Task Refresh()
        {
            var customerId = await GetCustomerId();
            var addresses = await OcapiApi.GetAddresses(customerId);
            // There is no try here, so fetch failures propagate. Every caller in this class
            // catches and logs them.
            _addresses = addresses.Where(a => a.IsValid()).ToList();
        }

        private static async Task<string> GetCustomerId()
        {
            var user = await UserMgr.GetUser(false);
            // Null when there is no user, and it is passed to the API unchanged.
            return user?.CustomerId;
        }

        /// <summary>
        /// Declared async void to fit the event signature, so the event's raiser cannot await
        /// Initialize.
        /// </summary>
        private static async void OnUserLoggedIn(object sender, AuthEventArgs args)
        {
            await Initialize();
        }
    }
}
