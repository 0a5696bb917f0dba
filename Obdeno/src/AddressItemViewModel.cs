namespace Obdeno
{
    /// <summary>
    /// One row of an address list. The address Id doubles as the name the shopper gave the
    /// address.
    /// </summary>
    public class AddressItemViewModel : ViewModelBase
    {
        private Address _address;
        private bool _isSelected;

        public AddressItemViewModel(Address address)
        {
            SetAddress(address);
        }

        public Address Address => _address;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Name => _address?.Id;

        public string FullName => _address?.FullName;

        public string Line1 => _address?.Line1;

        public string Line2 => _address?.Line2;

        public string Phone => _address?.Phone;

        /// <summary>
        /// Replaces the address after an edit; every display line is raised again.
        /// </summary>
        public void SetAddress(Address address)
        {
            _address = address;
            RaisePropertyChanged(nameof(Address));
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(FullName));
            RaisePropertyChanged(nameof(Line1));
            RaisePropertyChanged(nameof(Line2));
            RaisePropertyChanged(nameof(Phone));
        }
    }
}
