/*
 * Holds the editable fields of a postal address, validates them and turns them back into an
 * Address. SetAddress and ClearAddress fill or empty every field and raise Reset.
 * CheckIsValidAddress recomputes IsAddressValid and raises UpdateBindings, which the page view
 * model listens to. The per-field Done commands only drive inline error flags, and LookupState
 * fills city and state from the zip code. Region-specific parts, such as the states list, the zip
 * validator and the region code, come from AppContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Obdeno;
using Xamarin.Forms;

namespace Obdeno
{
    public class AddressViewViewModel : ViewModelBase
    {
        private string _addressName;
        private string _firstName;
        private string _lastName;
        private string _streetAddress;
        private string _aptSuite;
        private string _zipCode;
        private string _city;
        private string _state;
        private string _phone;
        private Keyboard _keyboard;
        private State _selectedState;
        private bool _isAddressValid;
        private bool _isEditing;
        private string _addressId;

        /// <summary>
        /// Each of these three properties resolves from AppContainer on every access; the instance
        /// is not cached.
        /// </summary>
        private ILocationServices LocationServices => AppContainer.Resolve<ILocationServices>();

        private ZipCodeValidatorBase ZipCodeValidator => AppContainer.Resolve<RegionManager>().GetZipCodeValidator();

        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>(); 

        public event EventHandler UpdateBindings;

        public event EventHandler Reset;

        public AddressViewViewModel(Address address = null)
        {
            // The states list is copied once here, so every later lookup by abbreviation searches
            // this snapshot.
            States = AppContainer.Resolve<RegionManager>().GetStates().ToList();

            if (address != null)
            {
                SetAddress(address);
            }

            UpdateKeyboard();
        }

        /// <summary>
        /// Address.Id is shown as AddressName and also kept in _addressId, which takes priority
        /// when Address is built, so renaming a loaded address keeps its id. The form is validated
        /// straight away so IsAddressValid reflects the loaded data.
        /// </summary>
        public void SetAddress(Address address)
        {
            _addressId = address.Id;
            AddressName = address.Id;
            FirstName = address.FirstName;
            LastName = address.LastName;
            StreetAddress = address.StreetAddress;
            AptSuite = address.AptSuite;
            ZipCode = address.PostalCode;
            City = address.City;
            State = address.StateProvince;
            Phone = address.Phone;

            // IsEditing is set true only here, and ClearAddress does not reset it.
            IsEditing = true;

            CheckIsValidAddress();

            Reset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike SetAddress, this leaves IsEditing and IsAddressValid untouched and does not rerun
        /// validation.
        /// </summary>
        public void ClearAddress()
        {
            _addressId = null;
            AddressName = null;
            FirstName = null;
            LastName = null;
            StreetAddress = null;
            AptSuite = null;
            ZipCode = null;
            City = null;
            State = null;
            Phone = null;

            Reset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The four per-field flags start true, so a field counts as valid until its Done command
        /// checks it.
        /// </summary>
        private bool _isZipCodeValid = true;

        public ICommand ZipCodeDoneCommand => new Command(ValidateZipCode);

        private bool _isPhoneValid = true;

        public ICommand PhoneDoneCommand => new Command(ValidatePhone);

        private bool _isFirstNameValid = true;

        public ICommand FirstNameDoneCommand => new Command(ValidateFirstName);

        private bool _isLastNameValid = true;

        public ICommand LastNameDoneCommand => new Command(ValidateLastName);

        public string AddressName
        {
            get { return _addressName; }
            set { SetProperty(ref _addressName, value); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        public string StreetAddress
        {
            get { return _streetAddress; }
            set { SetProperty(ref _streetAddress, value); }
        }

        public string AptSuite
        {
            get { return _aptSuite; }
            set { SetProperty(ref _aptSuite, value); }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { SetProperty(ref _zipCode, value); }
        }

        public string City
        {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }

        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }

        public bool IsZipCodeValid
        {
            get { return _isZipCodeValid; }
            set { SetProperty(ref _isZipCodeValid, value); }
        }

        public bool IsPhoneValid
        {
            get { return _isPhoneValid; }
            set { SetProperty(ref _isPhoneValid, value); }
        }

        public bool IsFirstNameValid
        {
            get { return _isFirstNameValid; }
            set { SetProperty(ref _isFirstNameValid, value); }
        }

        public bool IsLastNameValid
        {
            get { return _isLastNameValid; }
            set { SetProperty(ref _isLastNameValid, value); }
        }

        public Keyboard Keyboard
        {
            get { return _keyboard; }
            set { SetProperty(ref _keyboard, value); }
        }

        /// <summary>
        /// Setting a state object also overwrites the State abbreviation string. The reverse is not
        /// automatic, which is why Initialize and LookupState look the object up themselves.
        /// </summary>
        public State SelectedState
        {
            get { return _selectedState; }
            set
            {
                SetProperty(ref _selectedState, value);
                State = value.Abbreviation;
            }
        }

        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        public bool IsAddressValid
        {
            get { return _isAddressValid; }
            set { SetProperty(ref _isAddressValid, value); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetProperty(ref _isEditing, value); }
        }

        /// <summary>
        /// Each message joins two localized words with a space, for example the ZipCode entry
        /// followed by the Required entry.
        /// </summary>
        public string AddressNameRequiredText => Localized["AddressName"] + " " + Localized["Required"];

        public string FirstNameRequiredText => Localized["FirstName"] + " " + Localized["Required"];

        public string LastNameRequiredText => Localized["LastName"] + " " + Localized["Required"];

        public string StreetAddressRequiredText => Localized["StreetAddress"] + " " + Localized["Required"];

        public string ZipCodeRequiredText => Localized["ZipCode"] + " " + Localized["Required"];

        public string CityRequiredText => Localized["City"] + " " + Localized["Required"];

        public string StateRequiredText => Localized["State"] + " " + Localized["Required"];

        public string PhoneRequiredText => Localized["Phone"] + " " + Localized["Required"];

        public string ZipCodeInvalidText => Localized["ZipCode"] + " " + Localized["Invalid"];

        public string PhoneInvalidText => Localized["Phone"] + " " + Localized["Invalid"];

        public string FirstNameInvalidText => Localized["FirstName"] + " " + Localized["Invalid"];

        public string LastNameInvalidText => Localized["LastName"] + " " + Localized["Invalid"];

        public IList<State> States { get; private set; }

        /// <summary>
        /// Every field except AptSuite must be non-empty, and the names, zip and phone must also
        /// pass their validators. The &amp;&amp; chain stops at the first failure, so later
        /// validators are not consulted. UpdateBindings is raised even when the result is
        /// unchanged.
        /// </summary>
        public void CheckIsValidAddress()
        {
            IsAddressValid = !string.IsNullOrEmpty(AddressName) 
                && !string.IsNullOrEmpty(FirstName) && IsNameValid(FirstName)
                && !string.IsNullOrEmpty(LastName) && IsNameValid(LastName)
                && !string.IsNullOrEmpty(StreetAddress)
                && !string.IsNullOrEmpty(ZipCode) && ZipCodeValidator.IsValid(ZipCode)
                && !string.IsNullOrEmpty(City)
                && !string.IsNullOrEmpty(State)
                && !string.IsNullOrEmpty(Phone) && IsValidPhoneFormat;

            UpdateBindings?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs only for a zip the region validator accepts, and a lookup failure is logged and
        /// ends the method. City and State are filled only while still empty, so typed values are
        /// never overwritten. SelectedState is set only when the returned abbreviation is in
        /// States; for example, a result of TX selects the matching entry. Being async void, the
        /// method cannot be awaited.
        /// </summary>
        public async void LookupState()
        {
            if (ZipCodeValidator.IsValid(ZipCode))
            {
                Address address;
                try
                {
                    address = await LocationServices.GetCityAndStateFromZip(ZipCode);
                }
                catch (Exception ex)
                {
                    Logging.LogError("Error looking up city and state", ex);
                    return;
                }

                if (!string.IsNullOrEmpty(address?.City) && string.IsNullOrEmpty(City))
                {
                    City = address.City;
                }

                if (!string.IsNullOrEmpty(address?.StateProvince) && string.IsNullOrEmpty(State))
                {
                    State = address.StateProvince;

                    if (States.FirstOrDefault(s => s.Abbreviation == State) != null)
                    {
                        SelectedState = States.FirstOrDefault(s => s.Abbreviation == State);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the State string set by SetAddress to its entry in States so SelectedState shows
        /// it. An unknown or null abbreviation leaves SelectedState as it was.
        /// </summary>
        public void Initialize()
        {
            if (State != null && States.FirstOrDefault(s => s.Abbreviation == State) != null)
            {
                SelectedState = States.FirstOrDefault(s => s.Abbreviation == State);
            }
        }

        /// <summary>
        /// Builds a new Address on every read. The id is the loaded id when one exists, otherwise
        /// the address name with trailing spaces trimmed; for example, a name of "Home  " gives the
        /// id "Home".
        /// </summary>
        public Address Address
        {
            get => new Address
            {
                Id = _addressId ?? AddressName?.TrimEnd(),
                FirstName = FirstName,
                LastName = LastName,
                StreetAddress = StreetAddress,
                AptSuite = AptSuite,
                PostalCode = ZipCode,
                City = City,
                StateProvince = State,
                Phone = Phone
            };
        }

        /// <summary>
        /// The Validate methods treat an empty field as valid and leave emptiness to
        /// CheckIsValidAddress, so only non-empty bad input sets an invalid flag.
        /// </summary>
        private void ValidateZipCode()
        {
            IsZipCodeValid = string.IsNullOrEmpty(ZipCode) || ZipCodeValidator.IsValid(ZipCode);
        }

        private void ValidatePhone()
        {
            IsPhoneValid = string.IsNullOrEmpty(Phone) || IsValidPhoneFormat;
        }

        private void ValidateFirstName()
        {
            IsFirstNameValid = string.IsNullOrEmpty(FirstName) || IsNameValid(FirstName);
        }

        private void ValidateLastName()
        {
            IsLastNameValid = string.IsNullOrEmpty(LastName) || IsNameValid(LastName);
        }

        private void UpdateKeyboard()
        {
            var regionCode = RegionMgr.GetRegionCode();

            // The US region gets the numeric keyboard, and every other region gets the text
            // keyboard.
            Keyboard = regionCode.Equals(RegionManager.US) ? Keyboard.Numeric : Keyboard.Text;
        }

        private bool IsNameValid(string name) 
        {
            return NameValidator.IsValid(name);
        }

        /// <summary>
        /// Reads the current Phone on each access and delegates to PhoneNumberValidator.
        /// </summary>
        private bool IsValidPhoneFormat => PhoneNumberValidator.IsValid(Phone);
    }
}
