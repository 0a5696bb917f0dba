namespace Obdeno
{
    /// <summary>
    /// Dialog bound to its own view model: setting ViewModel makes it both the binding context
    /// and the DialogPageViewModel.
    /// </summary>
    public class DialogPage<TViewModel> : DialogPage where TViewModel : DialogPageViewModel
    {
        public TViewModel ViewModel
        {
            get => (TViewModel)DialogPageViewModel;
            set
            {
                DialogPageViewModel = value;
                BindingContext = value;
            }
        }
    }
}
