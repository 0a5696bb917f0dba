/*
 * Holds the shipping methods offered for the shopper's bag and looks up HubBox collect points.
 * Refresh fetches the bag's methods from OCAPI and keeps the raw list privately. It then publishes
 * a filtered ShippingMethods list, checking each method against a PO box address, the
 * allowed-method configuration, the bag type and the bag's payment methods. SelectShipment writes
 * a chosen method and address back to the bag through BagManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public static class ShippingManager
    {
        /// <summary>
        /// StorePickUp and DefaultShippingMethod search this unfiltered list, so they can return a
        /// method that the filtering removed from ShippingMethods.
        /// </summary>
        private static List<ShippingMethod> _shippingMethods = new List<ShippingMethod>();

        /// <summary>
        /// This stays null until a Refresh succeeds.
        /// </summary>
        public static IEnumerable<ShippingMethod> ShippingMethods { get; private set; }
        public static ShippingMethod StorePickUp => _shippingMethods.FirstOrDefault(sm => sm.IsStorePickup);
        public static ShippingMethod DefaultShippingMethod => _shippingMethods.FirstOrDefault(sm => sm.IsDefault);
        public static string DefaultShippingMethodId => DefaultShippingMethod?.Id;

        private static IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private static IHubBoxApi HubBoxApi => AppContainer.Resolve<IHubBoxApi>();
        private static BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();

        public static async Task Initialize()
        {
            bool isLoggedIn = await UserMgr.IsLoggedIn();
            // Guests get no shipping methods loaded at startup.
            if (isLoggedIn)
            {
                await Refresh(BagMgr.MyBag);
            }
        }

        public static async Task Refresh(Bag bag)
        {
            try
            {
                Shipment shipment = BagMgr.GetDefaultShipment(bag);
                // "me" is passed as the shipment id when the bag has no default shipment.
                string shipmentId = shipment?.Id ?? "me";
                _shippingMethods = (await OcapiApi.GetShippingMethods(bag.BagId, shipmentId)).ToList();

                // Express methods are not valid if the shippping address is a P.O Box.
                // If any of the shipping methods are express, validate the address and fill this value accordingly.
                Address shipAddress = shipment?.ShippingAddress;
                bool isPOBox = false;
                // The PO box lookup runs only when some method is expedited, because only those
                // methods depend on it.
                if (_shippingMethods.Any(sm => sm.IsExpedited))
                {
                    // A missing shipping address counts as not a PO box.
                    isPOBox = shipAddress != null && await AddressManager.IsPOBoxAddress(shipAddress);
                }

                ShippingMethods = _shippingMethods.Where(sm => IsValidShippingMethod(sm, bag, isPOBox)).ToList();
            }
            catch (Exception e)
            {
                // After a failure, ShippingMethods keeps its previous value. The raw list may
                // already have been replaced if the fetch succeeded before the error.
                Logging.LogError("error refreshing shpping methods", e);
            }
        }

        public static async Task SelectShipment(Shipment shipment)
        {
            // The method and the address are applied independently, and a null shipment changes
            // nothing.
            if (shipment?.ShippingMethod != null)
            {
                await BagMgr.SelectShippingMethod(shipment.ShippingMethod);
                AnalyticsTracker.TrackAddShippingInfo(shipment.ShippingMethod, BagMgr.MyBag.Items);
            }

            if (shipment?.ShippingAddress != null)
            {
                await BagMgr.SetShippingAddress(shipment.ShippingAddress);
            }
        }

        public static async Task<IEnumerable<CollectPoint>> GetCollectPoints(Location location)
        {
            IEnumerable<CollectPoint> collectPoints = Enumerable.Empty<CollectPoint>();
            // A null location or a failed call yields an empty sequence instead of an error.
            if (location != null)
            {
                try
                {
                    collectPoints = await HubBoxApi.GetCollectPoints(location.Latitude, location.Longitude);
                }
                catch(Exception e)
                {
                    Logging.LogError("Error gettingg HubBox collect points", e);
                }
            }
            return collectPoints;
        }

        public static async Task<IEnumerable<CollectPoint>> GetCollectPoints(string zipCode)
        {
            // Unlike the location overload, this one catches nothing, so API exceptions reach the
            // caller.
            return await HubBoxApi.GetCollectPoints(zipCode);
        }

        /// <summary>
        /// The checks run in order: PO box, allowed list, pickup-only bag, then local pickup
        /// against the other methods.
        /// </summary>
        private static bool IsValidShippingMethod(ShippingMethod shippingMethod, Bag bag, bool isPOBox)
        {
            // If the shipping address is a PO BOX, Overnight and 2Day Express methods shouldn't be available
            if (shippingMethod.IsExpedited && isPOBox)
            {
                return false;
            }

            if (!StaticConfigurationManager.GetAllowedShippingMethods().Any(w => w.Equals(shippingMethod.Id, StringComparison.InvariantCultureIgnoreCase)))
                return false;

            if (bag.IsBopisBag)
            {
                // A bag whose IsBopisBag is set accepts only store pickup methods.
                return shippingMethod.IsStorePickup;
            }

            if (shippingMethod.IsLocalPickup)
            {
                // This inspects BagMgr.MyBag rather than the bag parameter. Local pickup is hidden
                // once a Klarna or Apple Pay payment is present.
                return !BagMgr
                                        .MyBag
                                        .Payments.Any(p => p.PaymentMethodId == PaymentMethod.KLARNA || p.PaymentMethodId == PaymentMethod.APPLE_PAY);
            }
            else
            {
                // For ordinary bags, store pickup methods are excluded.
                return !shippingMethod.IsStorePickup;
            }
        }
    }
}
