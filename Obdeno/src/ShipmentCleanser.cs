using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Tidies the shipments of a server bag: shipments left without items are deleted, and when
    /// the default shipment "me" is empty the items of the one other shipment move into it with
    /// that shipment's method, so a bag that no longer mixes pickup and delivery has one shipment.
    /// </summary>
    public class ShipmentCleanser
    {
        private const string DEFAULT_SHIPMENT_ID = "me";

        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        private Bag _bag;

        public ShipmentCleanser(Bag bag)
        {
            _bag = bag;
        }

        /// <summary>
        /// Returns the bag as the server has it after the changes.
        /// </summary>
        public async Task<Bag> Cleanse()
        {
            var emptyShipments = _bag.Shipments
                .Where(s => s.Id != DEFAULT_SHIPMENT_ID && !_bag.Items.Any(i => i.ShipmentId == s.Id))
                .ToList();
            foreach (var shipment in emptyShipments)
            {
                _bag = await OcapiApi.DeleteShipment(shipment.Id, _bag.BagId);
            }

            var otherShipments = _bag.Shipments.Where(s => s.Id != DEFAULT_SHIPMENT_ID).ToList();
            var isDefaultEmpty = !_bag.Items.Any(i => i.ShipmentId == DEFAULT_SHIPMENT_ID);
            if (isDefaultEmpty && otherShipments.Count == 1)
            {
                var shipment = otherShipments[0];
                if (shipment.ShippingMethod != null)
                {
                    _bag = await OcapiApi.SetShippingMethod(shipment.ShippingMethod, _bag.BagId, DEFAULT_SHIPMENT_ID);
                }

                foreach (var item in _bag.Items.Where(i => i.ShipmentId == shipment.Id).ToList())
                {
                    _bag = await OcapiApi.MoveItem(item, DEFAULT_SHIPMENT_ID, _bag.BagId);
                }

                _bag = await OcapiApi.DeleteShipment(shipment.Id, _bag.BagId);
            }

            return _bag;
        }
    }
}
