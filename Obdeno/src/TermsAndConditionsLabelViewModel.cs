/*
 * Exposes a command that has WebUtil open the link stored under a fixed key.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	class TermsAndConditionsLabelViewModel : ViewModelBase
	{
		public TermsAndConditionsLabelViewModel()
		{
			OpenTermsAndConditionsCommand = new Command(OpenTermsAndConditions);
		}

		public ICommand OpenTermsAndConditionsCommand { get; private set; }

		void OpenTermsAndConditions() => WebUtil.OpenLink("policy_guesslistterms");
	}
}
