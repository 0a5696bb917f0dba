using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Base of every page. A page is an AbsoluteLayout that a NavigationPage stacks, slides and
    /// fades; the NavigationPage calls the lifecycle steps in the order pushed, appearing,
    /// appeared, disappearing, disappeared, popped.
    /// </summary>
    public abstract class PageBase : AbsoluteLayout
    {
        /// <summary>
        /// Navigation service, resolved on every access.
        /// </summary>
        protected INavigationService NavService => AppContainer.Resolve<INavigationService>();

        /// <summary>
        /// Whether the page may be left with a swipe; pages start with it on.
        /// </summary>
        public bool HasSwipeBack { get; set; } = true;

        /// <summary>
        /// Told by the hosting NavigationPage whether a back button applies (more than one page
        /// on its stack) and whether the stack is a modal one. A page without a navigation bar
        /// ignores it.
        /// </summary>
        public virtual void SetNavigationBarState(bool hasBackButton, bool isModal)
        {
        }

        protected internal virtual Task OnPushed() => Task.CompletedTask;

        protected internal virtual Task OnAppearing() => Task.CompletedTask;

        protected internal virtual Task OnAppeared() => Task.CompletedTask;

        protected internal virtual Task OnDisappearing() => Task.CompletedTask;

        protected internal virtual Task OnDisappeared() => Task.CompletedTask;

        protected internal virtual Task OnPopped() => Task.CompletedTask;
    }
}
