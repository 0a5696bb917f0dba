using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Delivery step of checkout: the shopper picks a shipping method and, for home delivery, one
    /// of the saved addresses (or adds one). ShippingMethodTask completes with the chosen
    /// shipment, or with null when the page is closed.
    /// </summary>
    public class ShippingMethodPageViewModel : CheckoutPageViewModelBase
    {
        private readonly TaskCompletionSource<Shipment> _shipmentSource = new TaskCompletionSource<Shipment>();
        private IEnumerable<ShippingMethod> _shippingMethods = Enumerable.Empty<ShippingMethod>();
        private ShippingMethod _selectedShippingMethod;
        private Address _selectedAddress;
        private bool _isDeliveryAddressRequired = true;
        private bool _isContinueEnabled;

        private BagManager BagMgr => AppContainer.Resolve<BagManager>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        public ShippingMethodPageViewModel()
        {
            // The stores of a store pickup bag, shown for information only.
            var storeAddresses = BagMgr.MyBag.Items
                .Where(i => i.Store?.Address != null)
                .Select(i => i.Store.Address)
                .Distinct()
                .Select(a => new AddressItemViewModel(a));
            SelectAddressViewModelPickup = new SelectAddressViewViewModel(storeAddresses);

            SelectAddressViewModel = new SelectAddressViewViewModel();
            SelectAddressViewModel.OnAddressSelected += AddressSelected;
            SelectAddressViewModel.RefreshAddresses(AddressManager.Addresses);
            var shippingAddress = SelectAddressViewModel.Addresses.FirstOrDefault(a => a.Address.Equals(BagMgr.ShippingAddress));
            if (shippingAddress != null)
            {
                SelectAddressViewModel.SelectAddress(shippingAddress.Address.Id);
            }

            UpdateSelection();
        }

        protected override string ScreenName => "Shipping Method";

        public Task<Shipment> ShippingMethodTask => _shipmentSource.Task;

        /// <summary>
        /// The shopper's saved addresses, for home delivery.
        /// </summary>
        public SelectAddressViewViewModel SelectAddressViewModel { get; private set; }

        /// <summary>
        /// The pickup stores' addresses, shown when store pickup is selected.
        /// </summary>
        public SelectAddressViewViewModel SelectAddressViewModelPickup { get; private set; }

        public IEnumerable<ShippingMethod> ShippingMethods
        {
            get => _shippingMethods;
            private set => SetProperty(ref _shippingMethods, value);
        }

        public ShippingMethod SelectedShippingMethod
        {
            get => _selectedShippingMethod;
            set
            {
                if (SetProperty(ref _selectedShippingMethod, value))
                {
                    UpdateSelection();
                }
            }
        }

        /// <summary>
        /// False for pickup methods, which need no delivery address.
        /// </summary>
        public bool IsDeliveryAddressRequired
        {
            get => _isDeliveryAddressRequired;
            private set => SetProperty(ref _isDeliveryAddressRequired, value);
        }

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            private set => SetProperty(ref _isContinueEnabled, value);
        }

        public ICommand SelectShippingMethodCommand => new Command<ShippingMethod>(m => SelectedShippingMethod = m);

        public ICommand AddAddressCommand => new Command(AddAddress);

        public ICommand ContinueCommand => new Command(Continue);

        /// <summary>
        /// The methods are loaded again for the bag as it is now; the bag's current method stays
        /// selected, else the default one, else the first.
        /// </summary>
        protected override async Task Initialize()
        {
            IsBusy = true;
            try
            {
                await ShippingManager.Refresh(BagMgr.MyBag);
                ShippingMethods = (ShippingManager.ShippingMethods ?? Enumerable.Empty<ShippingMethod>()).ToList();
                var currentId = BagMgr.DefaultShipment?.ShippingMethod?.Id ?? ShippingManager.DefaultShippingMethodId;
                SelectedShippingMethod = ShippingMethods.FirstOrDefault(m => m.Id == currentId) ?? ShippingMethods.FirstOrDefault();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Completes with null instead of popping; the checkout flow closes the page and shows
        /// the checkout sheet again.
        /// </summary>
        protected override void Close()
        {
            _shipmentSource.TrySetResult(null);
        }

        /// <summary>
        /// A page popped any other way (for example with the back button) counts as closed.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _shipmentSource.TrySetResult(null);
            await base.OnPopped();
        }

        private static bool IsPickup(ShippingMethod method) => method != null && (method.IsStorePickup || method.IsLocalPickup);

        private void UpdateSelection()
        {
            IsDeliveryAddressRequired = !IsPickup(SelectedShippingMethod);
            SelectAddressViewModel.IsVisible = IsDeliveryAddressRequired;
            SelectAddressViewModelPickup.IsVisible = SelectedShippingMethod?.IsStorePickup == true && SelectAddressViewModelPickup.Addresses.Any();
            IsContinueEnabled = SelectedShippingMethod != null && (!IsDeliveryAddressRequired || _selectedAddress != null);
        }

        private void AddressSelected(object sender, EventArgsAddress args)
        {
            _selectedAddress = args.Address;
            UpdateSelection();
        }

        /// <summary>
        /// Opens the address form inside this modal. An address that fails verification (and is
        /// not taken anyway) keeps the form open for another try; a saved address is selected.
        /// </summary>
        private async void AddAddress()
        {
            try
            {
                AddressResult result = await NavService.PresentAddressPage(null);
                while (result.Address != null)
                {
                    AddressVerificationResult verification = await AddressManager.IsValid(result.Address, false);
                    if (verification.IsValid || verification.UseAnyways)
                    {
                        await NavService.PopPageAsync();
                        IsBusy = true;
                        try
                        {
                            await AddressManager.AddAddress(result.Address);
                            SelectAddressViewModel.RefreshAddresses(AddressManager.Addresses);
                            var added = SelectAddressViewModel.Addresses.FirstOrDefault(a => a.Address.Equals(result.Address));
                            if (added != null)
                            {
                                SelectAddressViewModel.SelectAddressCommand.Execute(added);
                            }
                        }
                        finally
                        {
                            IsBusy = false;
                        }

                        return;
                    }

                    result.ViewModel.Reset();
                    result = await result.ViewModel.AddressTask;
                }
            }
            catch (Exception e)
            {
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }

        /// <summary>
        /// The checkout flow applies only the method for home delivery, so the delivery address
        /// is written to the bag here. The shipment carries a fresh copy of the method, without a
        /// collect point, so local pickup always asks for one.
        /// </summary>
        private async void Continue()
        {
            var method = SelectedShippingMethod;
            if (method == null)
            {
                return;
            }

            IsBusy = true;
            try
            {
                var shipment = new Shipment
                {
                    Id = BagMgr.DefaultShipment?.Id,
                    ShippingMethod = new ShippingMethod
                    {
                        Id = method.Id,
                        Name = method.Name,
                        ExpectedDelivery = method.ExpectedDelivery,
                        Rate = method.Rate,
                        IsDefault = method.IsDefault,
                        IsStorePickup = method.IsStorePickup
                    }
                };

                if (!IsPickup(method))
                {
                    await BagMgr.SetShippingAddress(_selectedAddress);
                    shipment.ShippingAddress = _selectedAddress;
                }

                // IsBusy stays set: the page is about to be closed.
                _shipmentSource.TrySetResult(shipment);
            }
            catch (Exception e)
            {
                IsBusy = false;
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
        }
    }
}
