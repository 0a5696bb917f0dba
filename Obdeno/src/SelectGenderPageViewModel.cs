/*
 * Shows two static images for picking a gender and exposes the pick as an awaitable task.
 * Selecting a gender first saves it through UserManager and then completes SelectionTask, which
 * callers await to get the choice.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    public class SelectGenderPageViewModel : PageViewModel
    {
        private readonly TaskCompletionSource<Gender> _selectionTaskCompletionSource = new TaskCompletionSource<Gender>();

        private UserManager UserMgr => AppContainer.Resolve<UserManager>();

        protected override string ScreenName => "Select Gender";

        public Task<Gender> SelectionTask => _selectionTaskCompletionSource?.Task;

        public ICommand SelectGenderCommand => new Command<Gender>(SelectGender);

        public string FemaleImage { get; private set; }
        public string MaleImage { get; private set; }


        public SelectGenderPageViewModel()
        {
            FemaleImage = StaticConfigurationManager.GetStaticImageUrl("stylequiz_w");
            MaleImage = StaticConfigurationManager.GetStaticImageUrl("stylequiz_m");
        }

        private async void SelectGender(Gender gender)
        {
            await UserMgr.SaveUserGender(gender);
            // TrySetResult lets later taps pass without throwing. The task keeps the first result,
            // but each tap still saves its own gender.
            _selectionTaskCompletionSource.TrySetResult(gender);
        }

    }
}
