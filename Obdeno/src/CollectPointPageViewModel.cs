/*
 * Lets the user pick a pickup location and enter a contact name and phone, then returns the chosen
 * CollectPoint through CollectPointTask. Points are loaded from the device location on Initialize
 * and on each location-changed message, or from a typed postal code in Search. Both paths rebuild
 * the address list of SelectAddressViewModel, and that list's selection event rechecks whether
 * Continue may run. Initialize subscribes to two messaging-center messages, which OnPopped
 * unsubscribes. The task completes with the built point from Continue, or with null from Close or
 * a pop.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;

namespace Obdeno
{
    public class CollectPointPageViewModel : CheckoutPageViewModelBase
    {
        /// <summary>
        /// Completed once: with the chosen point by Continue, or with null by Close or OnPopped.
        /// TrySetResult ignores later attempts.
        /// </summary>
        readonly TaskCompletionSource<CollectPoint> _collectPointSource = new TaskCompletionSource<CollectPoint>();
        bool _isContinueEnabled;
        bool _isAddressListVisible;
        string _zipCode;
        /// <summary>
        /// The validity flags start true so that no error text shows before the user finishes
        /// editing a field.
        /// </summary>
        bool _isPhoneValid = true;
        string _firstName;
        string _lastName;
        string _phone;
        bool _isFirstNameValid = true;
        bool _isLastNameValid = true;
        bool _hasResults = true;
        /// <summary>
        /// Holds the latest search results. Continue looks up the selected address among these, so
        /// they must correspond to the list currently bound in SelectAddressViewModel.
        /// </summary>
        IEnumerable<CollectPoint> _collectPoints;

        BagManager BagMgr => AppContainer.Resolve<BagManager>();
        ILocationServices LocationService => AppContainer.Resolve<ILocationServices>();
        IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        IPermissionsService PermissionsService => AppContainer.Resolve<IPermissionsService>();

        /// <summary>
        /// Prefills the contact fields from the bag's shipping address when one exists. It also
        /// subscribes to address selection so that Continue's enabled state follows the user's
        /// choice.
        /// </summary>
        public CollectPointPageViewModel()
        {
            SelectAddressViewModel = new SelectAddressViewViewModel();
            SelectAddressViewModel.OnAddressSelected += AddressSelected;

            Address shippingAddress = BagMgr.ShippingAddress;
            if (shippingAddress != null)
            {
                FirstName = shippingAddress.FirstName;
                LastName = shippingAddress.LastName;
                Phone = shippingAddress.Phone;
            }
        }

        public ICommand ContinueCommand => new Command(Continue);

        public ICommand LocationTappedCommand =>  new Command(LocationTapped);

        public ICommand SearchCommand => new Command(Search);

        public ICommand PhoneDoneCommand => new Command(ValidatePhone);

        public ICommand FirstNameDoneCommand => new Command(ValidateFirstName);

        public ICommand LastNameDoneCommand => new Command(ValidateLastName);

        public SelectAddressViewViewModel SelectAddressViewModel { get; private set; }

        public Task<CollectPoint> CollectPointTask => _collectPointSource.Task;

        public bool IsContinueEnabled
        {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        public bool IsAddressListVisible
        {
            get => _isAddressListVisible;
            set => SetProperty(ref _isAddressListVisible, value);
        }

        public bool HasResults
        {
            get => _hasResults;
            set => SetProperty(ref _hasResults, value);
        }

        public string ZipCode
        {
            get => _zipCode;
            set => SetProperty(ref _zipCode, value);
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public bool IsPhoneValid
        {
            get => _isPhoneValid;
            set => SetProperty(ref _isPhoneValid, value);
        }

        public bool IsFirstNameValid
        {
            get => _isFirstNameValid;
            set => SetProperty(ref _isFirstNameValid, value);
        }

        public bool IsLastNameValid
        {
            get => _isLastNameValid;
            set => SetProperty(ref _isLastNameValid, value);
        }

        public string FirstNameRequiredText => Localized["FirstName"] + " " + Localized["Required"];

        public string LastNameRequiredText => Localized["LastName"] + " " + Localized["Required"];

        public string PhoneInvalidText => Localized["Phone"] + " " + Localized["Invalid"];

        public string PhoneRequiredText => Localized["Phone"] + " " + Localized["Required"];

        public string FirstNameInvalidText => Localized["FirstName"] + " " + Localized["Invalid"];

        public string LastNameInvalidText => Localized["LastName"] + " " + Localized["Invalid"];

        protected override string ScreenName => "Pick Up Location";

        /// <summary>
        /// All three fields must be non-empty and valid, and one listed address must be selected.
        /// For example, a valid name and phone with no selected address leaves Continue disabled.
        /// </summary>
        public void CheckIsContinueEnabled()
        {
            IsContinueEnabled = !string.IsNullOrEmpty(FirstName)
                                && NameValidator.IsValid(FirstName) 
                                && !string.IsNullOrEmpty(LastName) 
                                && NameValidator.IsValid(LastName)
                                && !string.IsNullOrEmpty(Phone)
                                && PhoneNumberValidator.IsValid(Phone) 
                                && SelectAddressViewModel.Addresses.Any(a => a.IsSelected);
        }

        protected override async Task Initialize()
        {
            await base.Initialize();

            bool isLocationAvailable = await LocationManager.IsLocationAvailable();
            // The list is shown only when location is available and a location value is already
            // known.
            IsAddressListVisible = isLocationAvailable && LocationService.Location != null;
            MessagingCenter.Subscribe<Application, PermissionStatusPref>(this, Messages.LOCATION_PERMISSION_CHANGED, OnLocationStatusChanged);
            MessagingCenter.Subscribe<Application>(this, Messages.LOCATION_CHANGED, OnLocationChanged);
            await UpdateCollectionPoints();
        }

        /// <summary>
        /// The null result is set first, so a caller awaiting CollectPointTask is released before
        /// the base pop handling runs. The two messaging-center subscriptions made in Initialize
        /// are then removed.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            _collectPointSource.TrySetResult(null);
            await base.OnPopped();
            MessagingCenter.Unsubscribe<Application, PermissionStatusPref>(this, Messages.LOCATION_PERMISSION_CHANGED);
            MessagingCenter.Unsubscribe<Application>(this, Messages.LOCATION_CHANGED);
        }

        protected override void Close()
        {
            IsBusy = true;
            _collectPointSource.TrySetResult(null);
        }

        /// <summary>
        /// Only an Allowed status has an effect: it shows the list and marks the page busy. Any
        /// other status leaves the current state unchanged.
        /// </summary>
        void OnLocationStatusChanged(Application application, PermissionStatusPref permission)
        {
            if (permission == PermissionStatusPref.Allowed)
            {
                IsBusy = true;
                IsAddressListVisible = true;
            }
        }

        /// <summary>
        /// Declared async void so it can serve as a messaging-center callback; it reloads the
        /// points for the new location.
        /// </summary>
        async void OnLocationChanged(Application application)
        {
            await UpdateCollectionPoints();
        }

        /// <summary>
        /// Rechecks location availability. Only when location is available does it fetch points
        /// near LocationService.Location, preselect the one matching the default shipment's collect
        /// point, and recheck Continue. IsBusy is cleared in the finally block even if the fetch
        /// throws.
        /// </summary>
        async Task UpdateCollectionPoints()
        {
            IsBusy = true;

            IsAddressListVisible = await LocationManager.IsLocationAvailable();

            try
            {
                if (IsAddressListVisible)
                {
                    _collectPoints = await ShippingManager.GetCollectPoints(LocationService.Location);
                    HasResults = _collectPoints.Any();
                    // Id of the collect point already set on the default shipment, if there is
                    // one, so that point starts out selected in the rebuilt list.
                    string shipmentPointId = BagMgr.DefaultShipment?.ShippingMethod?.CollectPoint?.Id;
                    IEnumerable<AddressItemViewModel> addresses = _collectPoints.Select(a => new AddressItemViewModel(a.Address) { IsSelected = a.Id == shipmentPointId });
                    SelectAddressViewModel.Addresses = new ObservableCollection<AddressItemViewModel>(addresses);
                    CheckIsContinueEnabled();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        void AddressSelected(object sender, System.EventArgs args)
        {
            CheckIsContinueEnabled();
        }

        /// <summary>
        /// Builds the result from the selected list entry. The matching point is found in
        /// _collectPoints by address equality, and the typed name and phone are combined with that
        /// point's details. This relies on an address being selected, which CheckIsContinueEnabled
        /// requires before Continue is enabled.
        /// </summary>
        void Continue()
        {
            IsBusy = true;
            AddressItemViewModel selectedAddress = SelectAddressViewModel.Addresses.FirstOrDefault(a => a.IsSelected);
            CollectPoint point = _collectPoints.FirstOrDefault(cp => cp.Address.Equals(selectedAddress.Address));
            CollectPoint collectPoint = new CollectPoint
            {
                Id = point.Id,
                Name = point.Name,
                Network = point.Network,
                Type = point.Type,
                Address = new Address()
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    StreetAddress = point.Address.FirstName,
                    AptSuite = point.Address.StreetAddress,
                    City = point.Address.City,
                    StateProvince = point.Address.StateProvince,
                    PostalCode = point.Address.PostalCode,
                    Phone = Phone
                }
            };
            _collectPointSource.TrySetResult(collectPoint);
        }

        /// <summary>
        /// If location permission has never been asked for, this requests it and refreshes the
        /// location. For any other status, it asks whether to open the system settings.
        /// </summary>
        async void LocationTapped()
        {
            bool isPermissionUnknown = (await PermissionsService.GetLocationMonitoringStatus() == PermissionStatusPref.NotDetermined);
            if (isPermissionUnknown)
            {
                await PermissionsService.RequestLocationPermission();
                LocationManager.RefreshLocation();
            }
            else
            {
                bool shouldGoSettings = await AlertService.DisplayConfirmationAsync(Localized["TurnOnLocationServices"], null, Localized["Settings"], Localized["Close"]);
                if (shouldGoSettings)
                    Platform.OpenSettings();
            }
        }

        /// <summary>
        /// An empty postal code is ignored. The list is cleared before the request so stale points
        /// disappear while loading. On failure the results become empty and an error is reported.
        /// The finally block always shows the list, disables Continue until a new selection is
        /// made, and sets HasResults from whatever points remain.
        /// </summary>
        async void Search()
        {
            if (string.IsNullOrEmpty(ZipCode))
                return;
            IsBusy = true;
            try
            {
                SelectAddressViewModel.Addresses.Clear();
                _collectPoints = await ShippingManager.GetCollectPoints(ZipCode);
                IEnumerable<AddressItemViewModel> addresses = _collectPoints.Select(a => new AddressItemViewModel(a.Address));
                SelectAddressViewModel.Addresses = new ObservableCollection<AddressItemViewModel>(addresses);
            }
            catch (Exception e)
            {
                _collectPoints = Enumerable.Empty<CollectPoint>();
                HandleException(Localized["UnableToLoadPageContent"], e);
            }
            finally
            {
                IsBusy = false;
                IsAddressListVisible = true;
                IsContinueEnabled = false;
                HasResults = _collectPoints.Any();
            }
        }

        /// <summary>
        /// An empty field counts as valid here, so the invalid message appears only for bad input;
        /// CheckIsContinueEnabled enforces that the field is non-empty.
        /// </summary>
        void ValidatePhone()
        {
            IsPhoneValid = string.IsNullOrEmpty(Phone) || PhoneNumberValidator.IsValid(Phone);
        }

        void ValidateFirstName()
        {
            IsFirstNameValid = string.IsNullOrEmpty(FirstName) || NameValidator.IsValid(FirstName);
        }

        void ValidateLastName()
        {
            IsLastNameValid = string.IsNullOrEmpty(LastName) || NameValidator.IsValid(LastName);
        }
    }
}
