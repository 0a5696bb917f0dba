/*
 * Backs the user profile screen. Initialization fetches the user, derives display strings,
 * initializes the address, payment and billing managers, and then fills the child address and
 * payment selection view models from the managers' lists. Commands open edit pages through the
 * navigation service, push changes through the managers, and reload the child lists so the screen
 * mirrors manager state. Selection events from the child view models recompute whether the edit
 * actions are enabled. Add and update flows for addresses and cards retry by resetting the
 * still-open page and awaiting its next result.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;

namespace Obdeno
{
    public class UserProfilePageViewModel : PageViewModel
    {
        #region Private Properties

        private string _fullName;
        private string _dateOfBirth;
        private string _gender;
        private string _phone;
        private string _fullNameHelpText;
        private string _dobHelpText;
        private string _genderHelpText;
        private bool _isEditAddressEnabled;
        private bool _isEditPaymentEnabled;
        private bool _isAccountDeleted;

        /// <summary>
        /// Managers and services are resolved from the container on every access rather than
        /// stored.
        /// </summary>
        PaymentManager PaymentMgr => AppContainer.Resolve<PaymentManager>();
        BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();

        UserManager UserMgr => AppContainer.Resolve<UserManager>();
        INavigationService NavService => AppContainer.Resolve<INavigationService>();
        IDialogService DialogService => AppContainer.Resolve<IDialogService>();
        /// <summary>
        /// Cached user: null until Initialize fetches it, and EditProfile does nothing while it is
        /// null.
        /// </summary>
        User _user;

        #endregion

        protected override string ScreenName => "User Profile";

        /// <summary>
        /// The child selection view models live as long as this object; their selection events
        /// drive IsEditAddressEnabled and IsEditPaymentEnabled.
        /// </summary>
        public UserProfilePageViewModel()
        {
            SelectAddressViewModel = new SelectAddressViewViewModel();
            SelectAddressViewModel.OnAddressSelected += AddressSelected;

            SelectPaymentViewModel = new SelectPaymentViewViewModel();
            SelectPaymentViewModel.OnPaymentSelected += PaymentSelected;
        }

        #region Public Properties

        public SelectAddressViewViewModel SelectAddressViewModel { get; private set; }
        public SelectPaymentViewViewModel SelectPaymentViewModel { get; private set; }

        /// <summary>
        /// Each command getter builds a new Command on every read, so a binding keeps whichever
        /// instance it read first.
        /// </summary>
        public ICommand EditProfileCommand => new Command(EditProfile);

        public ICommand NewAddressCommand => new Command(NewAddress);
        public ICommand EditAddressCommand => new Command(EditAddress);
        public ICommand DeleteAddressCommand => new Command(DeleteAddress);

        public ICommand NewPaymentCommand => new Command(NewPayment);
        public ICommand EditPaymentCommand => new Command(EditPayment);
        public ICommand DeletePaymentCommand => new Command(DeletePayment);

        public ICommand DeleteAccountCommand => new Command(DeleteAccount);

        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }
        public string DateOfBirth
        {
            get => _dateOfBirth;
            set => SetProperty(ref _dateOfBirth, value);
        }

        public string Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public string FullNameHelpText
        {
            get => _fullNameHelpText;
            set => SetProperty(ref _fullNameHelpText, value);
        }

        public string DOBHelpText
        {
            get => _dobHelpText;
            set => SetProperty(ref _dobHelpText, value);
        }

        public string GenderHelpText
        {
            get => _genderHelpText;
            set => SetProperty(ref _genderHelpText, value);
        }

        public bool IsEditAddressEnabled
        {
            get => _isEditAddressEnabled;
            set => SetProperty(ref _isEditAddressEnabled, value);
        }
        public bool IsEditPaymentEnabled
        {
            get => _isEditPaymentEnabled;
            set => SetProperty(ref _isEditPaymentEnabled, value);
        }

        public bool IsAccountDeleted
        {
            get => _isAccountDeleted;
            set => SetProperty(ref _isAccountDeleted, value);
        }

        #endregion

        /// <summary>
        /// Sets IsBusy for the whole load and clears it in finally, whether or not a step throws.
        /// </summary>
        protected override async Task Initialize()
        {
            await base.Initialize();

            IsBusy = true;

            try
            {
                // Any exception from here onward skips the remaining steps, so the lists may stay
                // empty while the handler reports the failure.
                _user = await UserMgr.GetUser(true);

                UpdateProperties();

                // The help texts are taken once from the values UpdateProperties just set;
                // EditProfile later calls only UpdateProperties, so they keep their initial text.
                FullNameHelpText = FullName;
                // With a DateOfBirth of 05-14, this becomes the localized DateOfBirth label, a
                // space, and 05-14.
                DOBHelpText = $"{Localized["DateOfBirth"]} {DateOfBirth}";
                GenderHelpText = $"{Localized["Gender"]} {Gender}";

                // Managers must finish initializing before LoadAddresses and LoadPayments read
                // their lists.
                await AddressManager.Initialize();
                await PaymentMgr.Initialize();
                await BillingMgr.Initialize();

                LoadAddresses();
                LoadPayments();
            }
            catch (Exception ex)
            {
                HandleException(Localized["UnableToLoadPageContent"], ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void AddressSelected(object sender, EventArgs args)
        {
            UpdateIsEditAddressEnabled();
        }

        private void PaymentSelected(object sender, EventArgs args)
        {
            UpdateIsEditPaymentEnabled();
        }

        async void EditProfile()
        {
            if (_user == null)
            {
                return;
            }

            // The edit page's result is awaited and the page is then popped, even when the result
            // is null.
            User updatedUser = await NavService.PresentEditProfilePage(_user);
            await NavService.PopPageAsync();

            if (updatedUser != null)
            {
                IsBusy = true;

                try
                {
                    // The user returned by the manager replaces the cached one; on failure the
                    // error is logged and the old values stay shown, and the finally still clears
                    // IsBusy despite the return.
                    _user = await UserMgr.UpdateUser(updatedUser);
                    UpdateProperties();
                }
                catch (Exception e)
                {
                    Logging.LogError("Error Updating User", e);
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        #region Addresses

        async void NewAddress()
        {
            // Passing null opens an empty address page for a new entry.
            AddressResult result = await NavService.PresentAddressPage(null);
            await AddAddress(result);
        }

        /// <summary>
        /// A null Address means the user left the page, so nothing is done. If the address
        /// verifies, or the result says to use it anyway, the page is popped and the address saved.
        /// Otherwise the same page is reset, its next result is awaited, and the method recurses;
        /// IsBusy stays true while the user corrects the form.
        /// </summary>
        async Task AddAddress(AddressResult result)
        {
            if (result.Address != null)
            {
                IsBusy = true;

                try
                {
                    AddressVerificationResult verification = await AddressManager.IsValid(result.Address, false);

                    if (verification.IsValid || verification.UseAnyways)
                    {
                        await NavService.PopPageAsync();

                        await AddressManager.AddAddress(result.Address);
                        LoadAddresses();
                    }
                    else
                    {
                        result.ViewModel.Reset();
                        result = await result.ViewModel.AddressTask;
                        // Each recursion level sets IsBusy again and clears it in its own finally,
                        // so IsBusy is false once the outermost call returns.
                        await AddAddress(result);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(Localized["UnableToLoadPageContent"], ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        async void EditAddress()
        {
            // Assumes an address is selected; IsEditAddressEnabled tracks whether one is.
            AddressItemViewModel selected = SelectAddressViewModel.Addresses.FirstOrDefault(a => a.IsSelected);
            AddressResult result = await NavService.PresentAddressPage(selected.Address);

            Address edited = result.Address;

            if (edited != null)
            {
                // The page is popped before comparing, so an unchanged edit just closes it.
                await NavService.PopPageAsync();

                // The edited address is matched to the stored one by Id, and Equals decides
                // whether an update is sent at all.
                Address existing = AddressManager.Addresses.FirstOrDefault(a => a.Id == edited.Id);
                if (!existing.Equals(edited))
                {
                    try
                    {
                        IsBusy = true;

                        await AddressManager.UpdateAddress(edited);
                        LoadAddresses();

                        // LoadAddresses rebuilds the list, so the previous selection is restored
                        // by Id afterwards.
                        SelectAddressViewModel.SelectAddress(existing.Id);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError("Error updating address", ex);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected address without a confirmation step, reloads the list, and
        /// recomputes the edit flag because the selection may have gone with the deleted item.
        /// </summary>
        async void DeleteAddress()
        {
            try
            {
                IsBusy = true;

                AddressItemViewModel selected = SelectAddressViewModel.Addresses.FirstOrDefault(a => a.IsSelected);
                await AddressManager.DeleteAddress(selected.Address);

                LoadAddresses();

                UpdateIsEditAddressEnabled();
            }
            catch (Exception ex)
            {
                Logging.LogError("Error deleting address", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Payments

        /// <summary>
        /// The card page is popped only after AddCreditCard returns, including any retries, so it
        /// stays open while the user corrects rejected details.
        /// </summary>
        async void NewPayment()
        {
            CreditCardResult result = await NavService.PresentCreditCardPage(null);
            if (result.Payment != null)
            {
                IsBusy = true;

                try
                {
                    await AddCreditCard(result);
                    await NavService.PopPageAsync();
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// On failure it logs, shows a localized error, resets the open page, and awaits a new
        /// result. It recurses until a save succeeds or the user returns a null payment, which ends
        /// the loop without saving.
        /// </summary>
        async Task AddCreditCard(CreditCardResult result)
        {
            try
            {
                await PaymentMgr.AddPayment(result.Payment);
                LoadPayments();
            }
            catch (Exception ex)
            {
                Logging.LogError("Error saving payment", ex);
                App.HandleLocalizedException("TheCardDetails", ex);
                result.ResettablePage.Reset();
                result = await result.ResettablePage.ResultTask;
                if (result.Payment != null)
                {
                    await AddCreditCard(result);
                }
            }
        }

        async void EditPayment()
        {
            PaymentMethodItemViewModel selected = SelectPaymentViewModel.Payments.FirstOrDefault(p => p.IsSelected);
            CreditCardResult result = await NavService.PresentCreditCardPage(selected.Payment);

            Payment edited = result.Payment;

            if (edited != null)
            {
                // The stored payment is matched by CustomerPaymentId, and Equals decides whether
                // an update is sent.
                Payment existing = PaymentMgr.Payments.FirstOrDefault(p => p.CustomerPaymentId == edited.CustomerPaymentId);
                if (!existing.Equals(edited))
                {
                    IsBusy = true;

                    try
                    {
                        await UpdateCreditCard(result);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }

                // Runs after the update flow finishes, or at once when nothing changed.
                await NavService.PopPageAsync();
            }

        }

        /// <summary>
        /// Uses the same retry pattern as AddCreditCard: on failure it resets the page and retries
        /// with the new result. A retry that returns a null payment skips the update and ends the
        /// loop.
        /// </summary>
        async Task UpdateCreditCard(CreditCardResult result)
        {
            try
            {
                Payment edited = result.Payment;
                if (edited != null)
                {
                    await PaymentMgr.UpdatePayment(edited);

                    LoadPayments();
                    // The reload rebuilds the list, so the edited card is reselected by id and the
                    // edit flag is recomputed.
                    SelectPaymentViewModel.SelectPayment(edited.CustomerPaymentId);
                    UpdateIsEditPaymentEnabled();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Error saving payment", ex);
                App.HandleLocalizedException("TheCardDetails", ex);
                result.ResettablePage.Reset();
                result = await result.ResettablePage.ResultTask;
                await UpdateCreditCard(result);
            }
            finally
            {
                // Each recursion level clears IsBusy; EditPayment's own finally clears it again.
                IsBusy = false;
            }
        }

        /// <summary>
        /// IsBusy stays true while the confirmation dialog is open; the payment is deleted only
        /// when the dialog returns true.
        /// </summary>
        async void DeletePayment()
        {
            try
            {
                IsBusy = true;
                
                // Assumes a payment is selected; IsEditPaymentEnabled tracks whether one is.
                PaymentMethodItemViewModel selected = SelectPaymentViewModel.Payments.FirstOrDefault(a => a.IsSelected);
        
                bool result = await DialogService.PresentDeletePaymentConfirmationDialog(selected.Payment);

                if (result)
                {
                    await PaymentMgr.DeletePayment(selected.Payment);
                    LoadPayments();
                    UpdateIsEditPaymentEnabled();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Error deleting payment", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Pushes the manager's current list into the child view model; every address change calls
        /// this so the screen matches manager state.
        /// </summary>
        void LoadAddresses()
        {
            SelectAddressViewModel.RefreshAddresses(AddressManager.Addresses);
        }

        /// <summary>
        /// The payment counterpart of LoadAddresses, called after every payment change.
        /// </summary>
        void LoadPayments()
        {
            SelectPaymentViewModel.RefreshPayments(PaymentMgr.Payments);
        }

        /// <summary>
        /// Edit actions are enabled when any address item is selected.
        /// </summary>
        void UpdateIsEditAddressEnabled()
        {
            IsEditAddressEnabled = SelectAddressViewModel.Addresses.Any(a => a.IsSelected);
        }

        void UpdateIsEditPaymentEnabled()
        {
            IsEditPaymentEnabled = SelectPaymentViewModel.Payments.Any(p => p.IsSelected);
        }

        async void DeleteAccount()
        {
            // Stores whatever the delete-account page reports, so bindings can react to a
            // completed deletion.
            IsAccountDeleted = await NavService.PresentDeleteAccountPage();
        }

        /// <summary>
        /// Copies the cached user into the display properties; _user must be non-null.
        /// </summary>
        void UpdateProperties()
        {
            Gender = _user.Gender.GetLocalizedName();
            FullName = _user.FullName;
            // A birth date shaped like 1990-05-14 has length 10, and Substring(5, 5) gives 05-14.
            // A shorter or empty value leaves the previous DateOfBirth unchanged.
            if (!string.IsNullOrEmpty(_user.BirthDate) && _user.BirthDate.Length >= 10)
            {
                DateOfBirth = _user.BirthDate.Substring(5, 5);
            }
            // The phone number is formatted with a hyphen as the separator.
            Phone = PhoneNumberFormatBehavior.Format(_user.Phone, "-");
        }
    }
}
