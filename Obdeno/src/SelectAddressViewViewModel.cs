/*
 * Holds a selectable list of address rows and reports selections through OnAddressSelected and
 * edit requests through OnEditAddress. A tapped row is selected and all others are deselected.
 * Selecting by id only marks the match. RefreshAddresses rebuilds the rows from new addresses and
 * reselects the previously selected address by id, which raises the selection event again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class SelectAddressViewViewModel : ViewModelBase
    {
        public event EventHandlerAddress OnAddressSelected;
        public event EventHandler OnEditAddress;

        private ObservableCollection<AddressItemViewModel> _addresses;
        private bool _isVisible;

        public SelectAddressViewViewModel()
        {
            Addresses = new ObservableCollection<AddressItemViewModel>();
        }

        public SelectAddressViewViewModel(IEnumerable<AddressItemViewModel> addresses)
        {
            Addresses = new ObservableCollection<AddressItemViewModel>(addresses);
        }

        /// <summary>
        /// Selects by id without clearing the flags on other rows; an unknown id changes nothing
        /// and raises no event.
        /// </summary>
        public void SelectAddress(string id)
        {
            var address = Addresses.FirstOrDefault(a => a.Address.Id == id);
            if (address != null)
            {
                address.IsSelected = true;
                OnAddressSelected?.Invoke(this, new EventArgsAddress { Address = address.Address });
            }
        }

        public void RefreshAddresses(IEnumerable<Address> addresses)
        {
            var vms = addresses.Select(sa => new AddressItemViewModel(sa)).ToList();
            // The selection is captured before clearing because the new rows are fresh objects
            // with nothing selected. Example: if the address with id "a" was selected and is still
            // present, its new row is selected and the event fires again.
            var currentSelected = Addresses.FirstOrDefault(p => p.IsSelected);
            Addresses.Clear();
            foreach (var address in vms)
            {
                Addresses.Add(address);
            }
            if (currentSelected != null)
            {
                SelectAddress(currentSelected.Address.Id);
            }
        }

        public ICommand SelectAddressCommand => new Command<AddressItemViewModel>(SelectAddress);
        public ICommand EditAddressCommand => new Command<AddressItemViewModel>(EditAddress);

        public ObservableCollection<AddressItemViewModel> Addresses
        {
            get => _addresses;
            set => SetProperty(ref _addresses, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsEditButtonVisible { get; set; }

        private void SelectAddress(AddressItemViewModel address)
        {
            foreach (var add in Addresses)
            {
                add.IsSelected = add == address;
            }
            OnAddressSelected?.Invoke(this, new EventArgsAddress { Address = address.Address });
        }

        private void EditAddress(AddressItemViewModel address)
        {
            // The sender passed is the Address itself rather than this view model, so handlers
            // must cast sender to Address.
            OnEditAddress?.Invoke(address.Address, System.EventArgs.Empty);
        }
    }
}
