using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// The signed-in shopper's profile (UserProfilePageViewModel): name, date of birth, gender
    /// and phone with an edit button, the saved addresses and cards (tap one to select it for
    /// edit or delete), and account deletion. Once the account is deleted the page goes back.
    /// </summary>
    public class UserProfilePage : BaseContentPage<UserProfilePageViewModel>
    {
        public UserProfilePage()
        {
            ViewModel = new UserProfilePageViewModel();
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["MyProfile"];
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(UserProfilePageViewModel.IsAccountDeleted) || !ViewModel.IsAccountDeleted)
                return;

            // Posted, so the pop does not run inside the delete page's own pop (it would be dropped).
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await NavService.PopPageAsync();
                }
                catch (Exception e)
                {
                    App.HandleLocalizedException("UnableToLoadPageContent", e);
                }
            });
        }
    }
}
