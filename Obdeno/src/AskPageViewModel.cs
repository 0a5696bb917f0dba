/*
 * Base view model for a permission prompt page. Subclasses fill in the image, title, description
 * and button text. The page's two buttons resolve one awaited task with GRANT or POSTPONE. Callers
 * await SelectionTask to learn the choice, and once it has completed, further taps do nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	public abstract class AskPageViewModel : PageViewModel
	{
		protected const string OPTION_NOT_NOW = "Not Now";

		protected abstract string AskErrorMessage { get; }

		/// <summary>
		/// Completed at most once. Whichever of Ask or Postpone runs first decides the result that
		/// SelectionTask reports.
		/// </summary>
		protected TaskCompletionSource<AskPageResult> _selectionTaskCompletionSource = new TaskCompletionSource<AskPageResult>();

		public Task<AskPageResult> SelectionTask
		{
			get
			{
				return _selectionTaskCompletionSource?.Task;
			}
		}

        public ICommand AskCommand { get; private set; }
        public ICommand PostponeCommand { get; private set; }
        public ICommand OpenPrivacyPolicyCommand { get; private set; }

        protected AskPageViewModel()
        {
            AskCommand = new Command(Ask);
            PostponeCommand = new Command(Postpone);
            OpenPrivacyPolicyCommand = new Command(OpenPrivacyPolicy);
        }

        private string _backgroundImage;
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetProperty(ref _backgroundImage, value); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

		#region Ask
		private string _askText;
		public string AskText
		{
			get { return _askText; }
			set { SetProperty(ref _askText, value); }
		}
		#endregion

        private void Ask()
        {
			// Returns early on repeat taps after a choice. TrySetResult would also ignore a second
			// result, so this guard only skips the work.
			if (SelectionTask.IsCompleted)
			{
				return;
			}

            try
            {
                _selectionTaskCompletionSource.TrySetResult(AskPageResult.GRANT);
            }
            catch (Exception ex)
            {
                // Failures are reported with the subclass's message and not rethrown, because this
                // runs from a UI command.
                App.HandleException(AskErrorMessage, ex);
            }
		}

        private void Postpone()
        {
			if (SelectionTask.IsCompleted)
			{
				return;
			}

            try
            {
                _selectionTaskCompletionSource.TrySetResult(AskPageResult.POSTPONE);
            }
            catch (Exception ex)
            {
                App.HandleException(AskErrorMessage, ex);
            }
        }

        private void OpenPrivacyPolicy()
        {
            // Opens the privacy link by its configured key. It does not complete SelectionTask, so
            // the prompt stays open.
            WebUtil.OpenLink("policy_privacy");
        }
	}
}
