namespace Obdeno
{
    /// <summary>
    /// Dialog confirming a notify-me request; CancelCommand (from the base) closes it.
    /// </summary>
    public class NotifyMeConfirmationPageViewModel : DialogPageViewModel
    {
        public NotifyMeConfirmationPageViewModel(string email)
        {
            Email = email;
        }

        protected override string ScreenName => "Notify Me Confirmation";

        public string Email { get; private set; }

        /// <summary>
        /// The label may hold {0}, which receives the email address.
        /// </summary>
        public string Message => string.Format(Localized["NotifyMeConfirmation"], Email);
    }
}
