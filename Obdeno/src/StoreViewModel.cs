/*
 * Wraps a Store for a list row, building display strings from it on each read and tracking whether
 * the row is selected.
 */
namespace Obdeno
{
    public class StoreViewModel: ViewModelBase
    {
        bool _isSelected;

        public StoreViewModel(Store store)
        {
            Store = store;
        }

        public string Name => Store.Name;
        public string AddressLine1 => Store.Address.StreetAddress;
        /// <summary>
        /// Formats as "City, State PostalCode" on one line.
        /// </summary>
        public string AddressLine2 => $"{Store.Address.City}, {Store.Address.StateProvince} {Store.Address.PostalCode}";
        /// <summary>
        /// N1 rounds to one decimal, so a distance of 2.36 shows as "(2.4" followed by the
        /// localized word for miles and ")".
        /// </summary>
        public string Distance => $"({Store.Distance:N1} {Localized["Miles"]})";
        public string StoreId => Store.Id; 
        /// <summary>
        /// Selection is the only state this model changes; every other property reads through
        /// Store.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);         
            }
        }

        public Store Store {get; private set;}
    }
}
