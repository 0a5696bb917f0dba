/*
 * Confirmation page shown after a password reset request. Its Done command closes the modal with
 * animation and reports any navigation error with a page-load message instead of throwing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	public class PasswordResetSuccessPageViewModel : PageViewModel
	{
		private INavigationService NavService => AppContainer.Resolve<INavigationService>();

		public ICommand DoneCommand
		{
			get
			{
				return new Command(Done);
			}
		}

		protected override string ScreenName => "Password Reset Success";

		private async void Done()
		{
			try
			{
				await NavService.PopModalAsync(true);
			}
			catch (Exception ex)
			{
				App.HandleException(Localized["UnableToLoadPageContent"], ex);
			}
		}
	}
}
