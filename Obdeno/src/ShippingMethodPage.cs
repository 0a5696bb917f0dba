using System.Threading.Tasks;

namespace Obdeno
{
	/// <summary>
	/// Shipping method page UI.
	/// </summary>
	public class ShippingMethodPage : BaseContentPage<ShippingMethodPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing the shipping method page UI.
		/// </summary>
		public ShippingMethodPage()
		{
			ViewModel = new ShippingMethodPageViewModel();
            var selectAddressView = FindByName("selectAddressView") as SelectAddressView;
            // Two separate address pickers each get their own view model, one for delivery and one
            // for pickup.
            selectAddressView.BindingContext = ViewModel.SelectAddressViewModel;
            var selectAddressViewPickup = FindByName("selectAddressViewPickup") as SelectAddressView;
            selectAddressViewPickup.BindingContext = ViewModel.SelectAddressViewModelPickup;
		}

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<Shipment> ShippingMethodTask
        {
            get
            {
                return ViewModel.ShippingMethodTask;
            }
        }
	}
}
