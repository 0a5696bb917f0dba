/*
 * Shared base for the email-and-password pages. It holds the typed email and password, plus a
 * switch for device unlock (Touch ID or Face ID) whose starting value is read from stored
 * preferences. The toggle command flips the switch and shows an alert when the device can't use
 * local authentication. Saving the choice back is left to the subclasses. Services are resolved
 * from the container on every access rather than held in fields.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	public abstract class AuthViewModel : PageViewModel
	{
        private IAlertService AlertService => AppContainer.Resolve<IAlertService>();
        private ILocalAuthentication LocalAuthentication => AppContainer.Resolve<ILocalAuthentication>();
        private IBrowserService Browser => AppContainer.Resolve<IBrowserService>();
        public ICommand OpenTermsAndConditionsCommand { get; private set; }
        public ICommand ToggleLocalAuthenticationCommand { get; private set; }
        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();

        protected AuthViewModel()
        {
            IsUseLocalAuthentication = PrefsService.GetUseLocalAuthentication();
            // The label names Touch ID when the device reports it and Face ID otherwise. That word
            // fills the placeholder in the UseLocalAuth text.
            var kind = LocalAuthentication.IsTouchID ? Localized["TouchId"] : Localized["FaceId"];

            UseTouchIDText = string.Format(Localized["UseLocalAuth"], kind);
            OpenTermsAndConditionsCommand = new Command(OpenTermsAndConditions);
            ToggleLocalAuthenticationCommand = new Command(ToggleLocalAuthentication);
        }

		#region Email
		private string _email = string.Empty;
		public string Email
		{
			// A null set through the binding reads back as empty, so subclasses can call Trim or
			// Length without a null check.
			get { return _email ?? string.Empty; }
			set { SetProperty(ref _email, value); }
		}
		#endregion

		#region Password
		private string _password = string.Empty;
		public string Password
		{
			get { return _password ?? string.Empty; }
			set { SetProperty(ref _password, value); }
		}
        #endregion

        #region IsUseLocalAuthentication
        private bool _isUseLocalAuthentication;
		public bool IsUseLocalAuthentication
		{
            get { return _isUseLocalAuthentication; }
            set { SetProperty(ref _isUseLocalAuthentication, value); }
		}
        #endregion

        /// <summary>
        /// Computed from the device on each read, and this property raises no change notification
        /// of its own.
        /// </summary>
        public bool ShowLocalAuthentication => LocalAuthentication.CanUseLocalAuthentication;

        #region UseTouchIDText
        private string _useTouchIDText;
        public string UseTouchIDText
        {
            get { return _useTouchIDText; }
            set { SetProperty(ref _useTouchIDText, value); }
        }
        #endregion

        private void ToggleLocalAuthentication()
        {
            // The check reads the value before it flips: false here means the shopper is turning
            // unlock on, and the alert shows when the device can't use it.
            if (!IsUseLocalAuthentication && !LocalAuthentication.CanUseLocalAuthentication)
            {
                AlertService.DisplayAlertAsync(Localized["SetupTouchId"]);
            }

            // The flip happens whether or not the alert was shown.
            IsUseLocalAuthentication = !IsUseLocalAuthentication;
		}

        private void OpenTermsAndConditions()
        {
            // The terms URL is looked up by key in the static configuration and opened through the
            // browser service.
            var url = StaticConfigurationManager.GetLink("policy_guesslistterms");

            Browser.OpenUrl(url);
        }
	}
}
