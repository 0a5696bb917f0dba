/*
 * Drives the delete-account page. DeleteCommand deletes the user, records that the deletion
 * succeeded and pops the page. OnPopped then completes AccountDeletedTask with that flag. Leaving
 * the page any other way yields false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class DeleteAccountPageViewModel : PageViewModel
    {
        private bool _confirmDelete;
        private bool _accountDeleted;

        private UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private INavigationService NavService => AppContainer.Resolve<INavigationService>();

        protected override string ScreenName => "Delete Account";

        public ICommand DeleteCommand => new Command(DeleteAccount);

        private TaskCompletionSource<bool> _accountDeletedSource = new TaskCompletionSource<bool>();
        public Task<bool> AccountDeletedTask => _accountDeletedSource.Task;

        public bool ConfirmDelete
        {
            get => _confirmDelete;
            set => SetProperty(ref _confirmDelete, value);
        }

        protected internal override async Task OnPopped()
        {
            _accountDeletedSource.TrySetResult(_accountDeleted);
            await base.OnPopped();
        }

        private async void DeleteAccount() 
        {
            IsBusy = true;
            try
            {
                await UserMgr.DeleteUser();
                // The flag is set before the pop, so it is already true when OnPopped reads it.
                _accountDeleted = true;
                await NavService.PopPageAsync();
            }
            catch (Exception e)
            {
                // If DeleteUser throws, the flag stays false, the page remains open and the busy
                // state is still cleared.
                HandleException(Localized["UnableToDeleteAccount"], e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
