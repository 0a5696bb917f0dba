using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Form for the shopper's name, date of birth (as the server keeps it, yyyy-MM-dd), phone and
    /// gender. ProfileTask completes with an edited copy of the user on Save, or null when the
    /// page is left; the profile page pops this page and saves the copy.
    /// </summary>
    public class EditProfilePage : XamlContentPage
    {
        private static readonly Gender[] Genders = { Gender.Female, Gender.Male, Gender.Unspecified };

        private readonly TaskCompletionSource<User> _profileSource = new TaskCompletionSource<User>();
        private readonly User _user;
        private readonly ObdenoLabeledEntry _firstNameEntry;
        private readonly ObdenoLabeledEntry _lastNameEntry;
        private readonly ObdenoLabeledEntry _birthDateEntry;
        private readonly ObdenoLabeledEntry _phoneEntry;
        private readonly Picker _genderPicker;

        public EditProfilePage(User user)
        {
            _user = user;
            this.FindByName<NavigationBar>("navigationBar").Title = LocalizationService.GetText("EditProfile");

            _firstNameEntry = CreateEntry("firstNameEntry", "FirstName", user.FirstName);
            _lastNameEntry = CreateEntry("lastNameEntry", "LastName", user.LastName);
            _birthDateEntry = CreateEntry("birthDateEntry", "DateOfBirth", user.BirthDate);
            _phoneEntry = CreateEntry("phoneEntry", "Phone", user.Phone);

            _genderPicker = this.FindByName<Picker>("genderPicker");
            _genderPicker.Title = LocalizationService.GetText("Gender");
            _genderPicker.ItemsSource = Genders.Select(g => g.GetLocalizedName()).ToList();
            _genderPicker.SelectedIndex = Array.IndexOf(Genders, user.Gender);

            var saveButton = this.FindByName<Button>("saveButton");
            saveButton.Text = LocalizationService.GetText("Save");
            saveButton.Command = new Command(Save);
        }

        public Task<User> ProfileTask => _profileSource.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Completed at once, while the pop still holds the navigation lock: the PopPageAsync
            // the profile page runs after a null result is then dropped instead of popping the
            // profile page as well.
            _profileSource.TrySetResult(null);
        }

        private ObdenoLabeledEntry CreateEntry(string name, string placeholderKey, string text)
        {
            var entry = this.FindByName<ObdenoLabeledEntry>(name);
            entry.Placeholder = LocalizationService.GetText(placeholderKey);
            entry.Text = text;
            return entry;
        }

        private void Save()
        {
            _profileSource.TrySetResult(new User
            {
                Token = _user.Token,
                Email = _user.Email,
                Password = _user.Password,
                CustomerId = _user.CustomerId,
                CustomerNo = _user.CustomerNo,
                ContactId = _user.ContactId,
                LoyaltyData = _user.LoyaltyData,
                FirstName = _firstNameEntry.Text,
                LastName = _lastNameEntry.Text,
                BirthDate = _birthDateEntry.Text,
                Phone = _phoneEntry.Text,
                Gender = _genderPicker.SelectedIndex >= 0 ? Genders[_genderPicker.SelectedIndex] : _user.Gender
            });
        }
    }
}
