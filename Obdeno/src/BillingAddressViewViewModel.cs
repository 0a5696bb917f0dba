/*
 * Chooses a billing address from three sources: the bag's shipping address, a list of saved
 * addresses, or an entry form. Visibility flags decide which source is shown, and Address reads
 * from the first source that applies, in that order. The constructor sets the flags from the bag
 * and the saved addresses. Toggling, showing, editing, saving and hiding the form then reset the
 * flags and raise UpdateBindings so the page rechecks CanContinue. List selections and form edits
 * also raise UpdateBindings through UpdateAddressBindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class BillingAddressViewViewModel : ViewModelBase
    {
        #region Members

        private readonly Address _shippingAddress;
        
        /// <summary>
        /// _isEditing is passed to address validation and is reset whenever the form is hidden.
        /// </summary>
        private bool _isUseShippingAddressVisible = false, _isBillingAddressVisible = false, _isSelectAddressVisible = false, _useShippingAddress = false,
            _hasAddresses = false, _isSaveEnabled = false, _isSaveVisible, _isEditing;

        #endregion

        #region Properties
        
        private BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();
        
        private IInputModeManager InputModeManager => AppContainer.Resolve<IInputModeManager>();

        public event EventHandler UpdateBindings;

        public AddressViewViewModel AddressViewModel { get; } = new AddressViewViewModel(null);

        public BillingAddressViewViewModel()
        {
            // For a pickup bag or one with a collect point, the shipping address stays null, which
            // hides the use-shipping option.
            if (!BagMgr.MyBag.IsBopisBag && !BagMgr.HasCollectPoint)
            {
                _shippingAddress = BagMgr.ShippingAddress;
            }
            var addresses = SetupAddresses();
            SelectAddressViewModel = new SelectAddressViewViewModel(addresses) { IsEditButtonVisible = true };
            // Defaults to the shipping address when the bag has no billing address or its billing
            // address equals the shipping one. Example: with a shipping address set and billing
            // null this is true, so the list and the form both start hidden.
            UseShippingAddress = HasShippingAddress &&
                                 (BagMgr.MyBag.BillingAddress == null ||
                                  BagMgr.MyBag.BillingAddress.Equals(_shippingAddress));
            SelectAddressViewModel.OnAddressSelected += UpdateAddressBindings;
            SelectAddressViewModel.OnEditAddress += EditAddress;
            AddressViewModel.UpdateBindings += UpdateAddressBindings;
            IsUseShippingAddressVisible = _shippingAddress != null;
            IsSelectAddressVisible = !IsUseShippingAddressVisible;
            // The form opens at start only when there are no saved addresses and no shipping
            // address to fall back on.
            IsBillingAddressVisible = !AddressManager.Addresses.Any() && !HasShippingAddress;
            // Recomputes the flag set just above from the saved addresses and the shipping choice,
            // so the earlier value does not survive.
            IsSelectAddressVisible = AddressManager.Addresses.Any() && !UseShippingAddress;
            
            // Save is offered only when the form does not start open.
            IsSaveVisible = !IsBillingAddressVisible;
        }

        public bool IsUseShippingAddressVisible
        {
            get => _isUseShippingAddressVisible;
            set => SetProperty(ref _isUseShippingAddressVisible, value);
        }

        public bool UseShippingAddress
        {
            get => _useShippingAddress;
            set => SetProperty(ref _useShippingAddress, value);
        }

        public bool IsBillingAddressVisible
        {
            get => _isBillingAddressVisible;
            set => SetProperty(ref _isBillingAddressVisible, value);
        }

        public bool IsSelectAddressVisible
        {
            get => _isSelectAddressVisible;
            set => SetProperty(ref _isSelectAddressVisible, value);
        }

        public bool HasAddresses
        {
            get => _hasAddresses;
            set => SetProperty(ref _hasAddresses, value);
        }

        public bool IsSaveEnabled
        {
            get => _isSaveEnabled;
            set => SetProperty(ref _isSaveEnabled, value);
        }

        public bool IsSaveVisible
        {
            get => _isSaveVisible;
            set => SetProperty(ref _isSaveVisible, value);
        }

        public string ShippingAddressName => _shippingAddress?.FullName;

        public string ShippingAddressLine1 => _shippingAddress?.Line1;

        public string ShippingAddressLine2 => _shippingAddress?.Line2;

        public bool HasShippingAddress => _shippingAddress != null;
        
        /// <summary>
        /// Stays false while the form is open over a non-empty list, even if the form is valid.
        /// Otherwise it follows IsAddressValid.
        /// </summary>
        public bool CanContinue => (!SelectAddressViewModel.Addresses.Any() || !IsBillingAddressVisible) && IsAddressValid;

        /// <summary>
        /// Precedence is the shipping address when chosen, then the form when visible, then the
        /// selected list item. The result is null if no item is selected.
        /// </summary>
        public Address Address => UseShippingAddress ? BagMgr.ShippingAddress :
            IsBillingAddressVisible ? AddressViewModel.Address : SelectAddressViewModel.Addresses.FirstOrDefault(a => a.IsSelected)?.Address;

        /// <summary>
        /// The form checks its own fields. The other sources only need a non-null Address.
        /// </summary>
        public bool IsAddressValid => IsBillingAddressVisible ? AddressViewModel.IsAddressValid : Address != null;

        public SelectAddressViewViewModel SelectAddressViewModel { get; private set; }

        public ICommand ToggleUseShippingAddressCommand => new Command(ToggleUseShippingAddress);

        public ICommand AddAddressCommand => new Command(ShowAddress);

        public ICommand SaveAddressCommand => new Command(SaveAddress);

        public ICommand CancelCommand => new Command(Cancel);

        #endregion

        #region Methods
        
        /// <summary>
        /// Example: with saved addresses, turning shipping off shows the list and hides the form.
        /// With no saved addresses, the form opens instead.
        /// </summary>
        private void ToggleUseShippingAddress()
        {
            UseShippingAddress = !UseShippingAddress;

            var hasAddresses = AddressManager.Addresses.Any();
            IsBillingAddressVisible = !UseShippingAddress && !hasAddresses;
            HasAddresses = hasAddresses;
            IsSelectAddressVisible = HasAddresses && !UseShippingAddress;

            UpdateBindings?.Invoke(this, EventArgs.Empty);
            // The keyboard is hidden whenever the form is not showing.
            if (!IsBillingAddressVisible)
            {
                InputModeManager.HideKeyboard();
            }
        }

        /// <summary>
        /// HasAddresses is cleared while the form is open, and HideAddress restores it.
        /// </summary>
        private void ShowAddress()
        {
            HasAddresses = false;
            IsBillingAddressVisible = true;
            IsSelectAddressVisible = false;
            IsSaveEnabled = AddressViewModel.IsAddressValid;
            UpdateBindings?.Invoke(this, EventArgs.Empty);
        }

        private void EditAddress(object sender, EventArgs args)
        {
            // The address being edited arrives as the sender. _isEditing is set after ShowAddress,
            // so the later save validates in edit mode.
            AddressViewModel.SetAddress(sender as Address);
            ShowAddress();
            _isEditing = true;
        }

        private async void SaveAddress()
        {
            // If validation fails and UseAnyways is not set, nothing changes and the form stays
            // open.
            var addressValidation = await AddressManager.IsValid(AddressViewModel.Address, _isEditing);
            if (addressValidation.IsValid || addressValidation.UseAnyways)
            {
                var addresses = SelectAddressViewModel.Addresses.ToList();
                // An item with the same Id is updated in place. Otherwise the address is added as
                // a new item, but only when the list already has items; with an empty list the
                // form stays open.
                var addressItemViewModel = SelectAddressViewModel.Addresses
                    .FirstOrDefault(a => a.Address.Id == AddressViewModel.Address.Id);
                if (addressItemViewModel != null)
                {
                    addressItemViewModel.SetAddress(AddressViewModel.Address);
                    HideAddress();
                }
                else if (addresses.Any())
                {
                    addressItemViewModel = new AddressItemViewModel(AddressViewModel.Address);
                    SelectAddressViewModel.Addresses.Add(addressItemViewModel);
                    HideAddress();
                }
            }
        }

        private void Cancel()
        {
            HideAddress();
            InputModeManager.HideKeyboard();
        }

        /// <summary>
        /// Clears the form and the edit flag, and shows the list unless the shipping address is in
        /// use.
        /// </summary>
        private void HideAddress()
        {
            HasAddresses = AddressManager.Addresses.Any();
            IsBillingAddressVisible = false;
            IsSelectAddressVisible = !UseShippingAddress;
            AddressViewModel.ClearAddress();
            UpdateBindings?.Invoke(this, EventArgs.Empty);
            _isEditing = false;
        }

        /// <summary>
        /// Handles both list selection and form edits, keeping Save tied to the form's validity.
        /// </summary>
        private void UpdateAddressBindings(object sender, EventArgs args)
        {
            IsSaveEnabled = AddressViewModel.IsAddressValid;
            UpdateBindings?.Invoke(this, EventArgs.Empty);
        }
        
        private IEnumerable<AddressItemViewModel> SetupAddresses()
        {
            // A saved address is kept only if its StateProvince matches a state abbreviation from
            // RegionManager.
            var addresses = AddressManager.Addresses
                .Where(a => RegionMgr.GetStates().Any(s => s.Abbreviation == a.StateProvince))
                .Select(sa => new AddressItemViewModel(sa)).ToList();
            if (addresses.Any())
            {
                // The bag's billing address is selected in the list, or appended as a selected
                // item when it is absent. If no saved address passed the filter, it is not added.
                var billingAddress = BagMgr.MyBag.BillingAddress;
                if (billingAddress != null)
                {
                    var addressItem = addresses.FirstOrDefault(a => a.Address.Equals(billingAddress));
                    if (addressItem == null)
                    {
                        var addressItemViewModel = new AddressItemViewModel(billingAddress) { IsSelected = true };
                        addresses.Add(addressItemViewModel);
                    }
                    else
                    {
                        addressItem.IsSelected = true;
                    }
                }
            }
            return addresses;
        }
        
        #endregion
    }
}
