using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Page bound to a view model: setting ViewModel makes it the binding context, and every
    /// lifecycle step is handed on to it, so the view model's result tasks complete when the
    /// page is popped and its Initialize runs once the page is first pushed.
    /// </summary>
    public class BaseContentPage<TViewModel> : XamlContentPage where TViewModel : PageViewModel
    {
        private TViewModel _viewModel;

        public TViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext = value;
            }
        }

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            await ViewModel.OnPushed();
        }

        protected internal override async Task OnAppearing()
        {
            await base.OnAppearing();
            await ViewModel.OnAppearing();
        }

        protected internal override async Task OnAppeared()
        {
            await base.OnAppeared();
            await ViewModel.OnAppeared();
        }

        protected internal override async Task OnDisappearing()
        {
            await base.OnDisappearing();
            await ViewModel.OnDisappearing();
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            await ViewModel.OnDisappeared();
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            await ViewModel.OnPopped();
        }
    }
}
