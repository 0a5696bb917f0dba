using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Navigation page UI.
    /// </summary>
    public class NavigationPage : XamlContentPage
    {
        /// <summary>
        /// Duration of page animations in milliseconds.
        /// </summary>
        private const uint ANIMATION_DURATION_MS = 250;
        /// <summary>
        /// Easing function used for page animations.
        /// </summary>
        private static readonly Easing ANIMATION_EASING = Easing.CubicOut;

        /// <summary>
        /// Locking to synchronize access to condition.
        /// </summary>
        private readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Page currently being presented modally on top of the current page.
        /// </summary>
        public NavigationPage CurrentModal { get; private set; }
        /// <summary>
        /// Page currently being presented as a dialog on top of the current page.
        /// </summary>
        public DialogPage CurrentDialog { get; private set; }
        /// <summary>
        /// Page currently being presented as an action sheet on top of the current page.
        /// </summary>
        public ActionSheetPage CurrentActionSheet { get; private set; }

        /// <summary>
        /// Input mode manager.
        /// </summary>
        private IInputModeManager InputModeManager => AppContainer.Resolve<IInputModeManager>();

        /// <summary>
        /// Navigation stack.
        /// </summary>
        protected System.Collections.Generic.Stack<PageBase> _navigationStack = new System.Collections.Generic.Stack<PageBase>();
        /// <summary>
        /// Lazily-loaded dialog overlay.
        /// </summary>
        private readonly Lazy<DialogOverlay> _lazyDialogOverlay = new Lazy<DialogOverlay>();

        /// <summary>
        /// Initializes a new instance of the class defining a navigation page.
        /// </summary>
        public NavigationPage() => HasSwipeBack = false;

        /// <summary>
        /// Checks if the navigation stack contains more than one page.
        /// </summary>
        public bool HasMoreThanOnePage() => _navigationStack.Count > 1;

        /// <summary>
        /// Pushes a page onto the navigation stack.
        /// </summary>
        /// <param name="page">Page to push.</param>
        /// <param name="animated">Whether or not to animate the transition.</param>
        /// <param name="force">Whether or not to force the push; ignore other navigation in-flight.</param>
        /// <param name="backPage">Back to page to clear swipe back gesture transition.</param>
        public async Task PushPageAsync(PageBase page, bool animated = true, bool force = false, PageBase backPage = null)
        {
            // With force false the wait times out immediately, so a push made while another
            // navigation is running is silently dropped; force true waits indefinitely.
            if (!await _navigationSemaphore.WaitAsync(force ? -1 : 0)) return;

            try
            {
                // The outgoing page is told it is disappearing before the new page is stacked so
                // both lifecycles interleave in a consistent order.
                var currentPage = _navigationStack.PeekOrDefault();
                if (currentPage != null)
                    await currentPage.OnDisappearing();

                InputModeManager.HideKeyboard();

                // The back page is stacked under the new page, so a later pop reveals it instead
                // of the previous current page.
                if (backPage != null)
                    await AddBackPageToNavigationStack(backPage);

                _navigationStack.Push(page);
                // The back-button flag is based on the count after the push, e.g. pushing onto one
                // page gives count 2 and a back button.
                page.SetNavigationBarState(_navigationStack.Count > 1, this is ModalNavigationPage);
                await page.OnAppearing();
                // The page starts one full width to the right and slides to the origin.
                await AddChild(page, new Rectangle(Width, 0, Width, Height), new Rectangle(0, 0, Width, Height), animated);
                // Without animation the new child lands above the modal, so the modal is raised
                // back on top.
                if (!animated && CurrentModal != null) RaiseChild(CurrentModal);
                await page.OnAppeared();
                await page.OnPushed();

                if (currentPage != null)
                {
                    await currentPage.OnDisappeared();
                    // Index 0 is the oldest child, the previous page, which is taken out of the
                    // layout once covered; the stack still keeps it.
                    Children.RemoveAt(0);
                }
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Pops a page off the navigation stack.
        /// </summary>
        /// <param name="animated">Whether or not to animate the transition.</param>
        /// <param name="force">Whether or not to force the pop; ignore other navigation in-flight.</param>
        public async Task<PageBase> PopPageAsync(bool animated = true, bool force = false)
        {
            // With force false any in-flight navigation makes this return null, which
            // PopToRootAsync treats as a stop; force true waits for it.
            if (!await _navigationSemaphore.WaitAsync(force ? -1 : 0)) return null;

            try
            {
                if (_navigationStack.Count == 0) throw new Exception("Navigation stack is empty.");

                // Pop current page and lets listeners know that its disappearing.
                var page = _navigationStack.Pop();
                await page.OnDisappearing();

                // Check for previous page and lets listeners know that its on its way.
                var previousPage = _navigationStack.PeekOrDefault();
                if (previousPage != null)
                {
                    await previousPage.OnAppearing();
                    // The previous page is put back at index 0 so it renders beneath the page
                    // sliding out.
                    Children.Insert(0, previousPage);
                }

                // Now animate current child out of view.
                await RemoveChild(page, new Rectangle(0, 0, Width, Height), new Rectangle(Width, 0, Width, Height), animated);

                // Let current page know it has disappear and popped off the stack.
                await page.OnDisappeared();
                // Disappeared and popped are raised only after the slide-out animation finishes.
                await page.OnPopped();

                // Previous page is already in view, so just let listeners know.
                if (previousPage != null) await previousPage.OnAppeared();

                return page;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Determines whether or not a page can be popped off the navigation stack.
        /// </summary>
        public async Task<bool> CanPopPageAsync()
        {
            // Unlike navigation calls, the query waits for in-flight navigation so its answer
            // reflects the settled stack.
            await _navigationSemaphore.WaitAsync();

            try
            {
                return _navigationStack.Count > 1;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Pushes a page modally onto the navigation stack.
        /// </summary>
        /// <param name="page">Page to push.</param>
        /// <param name="animated">Whether or not to animate the transition.</param>
        public async Task PushModalAsync(PageBase page, bool animated = true, bool force = false)
        {
            if (!await _navigationSemaphore.WaitAsync(force ? -1 : 0)) return;

            try
            {
                // Only one modal at a time; a second request is ignored while one is shown.
                if (CurrentModal != null) return;

                var currentPage = _navigationStack.PeekOrDefault();
                if (currentPage != null)
                    await currentPage.OnDisappearing();
                
                // The page is wrapped in its own navigation container so it can push further pages
                // inside the modal.
                var modal = new ModalNavigationPage(page);
                CurrentModal = modal;
                modal.SetNavigationBarState(false, true);
                await modal.OnAppearing();
                // The modal slides up from below the screen to the origin.
                await AddChild(modal, new Rectangle(0, Height, Width, Height), new Rectangle(0, 0, Width, Height), animated);
                await modal.OnAppeared();
                await modal.OnPushed();

                if (currentPage != null)
                {
                    // The page under the modal stays in the layout, unlike a push, because it
                    // remains beneath the modal.
                    await currentPage.OnDisappeared();
                }
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Pops a page modally off the navigation stack.
        /// </summary>
        /// <param name="animated">Whether or not to animate the transition.</param>
        public async Task<PageBase> PopModalAsync(bool animated = true)
        {
            if (!await _navigationSemaphore.WaitAsync(0)) return null;

            try
            {
                // Only pop pages modally off the stack.
                if (CurrentModal == null) return null;

                // Inner pages of the modal receive their disappear and pop events before the modal
                // itself is dismissed.
                await ClearCurrentModalStack();
                var modal = CurrentModal;
                // Cleared before the awaits so a modal query during the animation already sees no
                // modal.
                CurrentModal = null;
                
                await modal.OnDisappearing();
                
                var previousPage = _navigationStack.PeekOrDefault();
                if (previousPage != null)
                {
                    await previousPage.OnAppearing();
                }

                // The modal slides back down one full height off screen.
                await RemoveChild(modal, new Rectangle(0, 0, Width, Height), new Rectangle(0, Height, Width, Height), animated);
                
                await modal.OnDisappeared();
                await modal.OnPopped();
                
                if (previousPage != null)
                {
                    await previousPage.OnAppeared();
                }

                return modal;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Determines whether or not a modal page can be popped off the navigation stack.
        /// </summary>
        public async Task<bool> CanPopModalAsync()
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                return CurrentModal != null;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Presents a page modally as a dialog on top of the current page.
        /// </summary>
        /// <param name="dialog">Dialog to present.</param>
        /// <param name="animated">Whether or not to animate the transition.</param>
        /// <param name="hasOutsideTapDismiss">Whether or not the dialog supports cancelling by tapping outside its bounds.</param>
        public async Task DisplayDialogAsync(DialogPage dialog, bool animated = true, bool hasOutsideTapDismiss = true)
        {
            // Dialogs are also dropped when navigation is in flight.
            if (!await _navigationSemaphore.WaitAsync(0)) return;

            try
            {
                if (CurrentDialog != null)
                    await ForceDismissDialogAsync(false);

                CurrentDialog = dialog;
                await dialog.OnAppearing();

                var dialogOverlay = _lazyDialogOverlay.Value;
                // When outside taps are disabled the overlay keeps no command, since dismissal
                // clears it back to null.
                if (hasOutsideTapDismiss) dialogOverlay.CancelTapGestureRecognizer.Command = dialog.DialogPageViewModel.CancelCommand;
                dialogOverlay.Opacity = 0;
                // The overlay uses proportional bounds 0,0,1,1 so it covers the whole page at any
                // size.
                Children.Add(dialogOverlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                var showOverlayTask = FadeChild(dialogOverlay, 1, animated);

                var finalBounds = AbsoluteLayout.GetLayoutBounds(dialog);
                // The dialog keeps its own layout width and height and slides up from the bottom
                // edge to its declared bounds; overlay fade and slide run together.
                var childAnimationTask = AddChild(dialog, new Rectangle(finalBounds.X, Height, finalBounds.Width, finalBounds.Height), finalBounds, animated);
                await Task.WhenAll(showOverlayTask, childAnimationTask);

                await dialog.OnAppeared();
                await dialog.OnPushed();
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Dismisses a dialog on top of the current page.
        /// </summary>
        /// <param name="animated">Whether or not to animate the transition.</param>
        public async Task<DialogPage> DismissDialogAsync(bool animated = true)
        {
            if (!await _navigationSemaphore.WaitAsync(0)) return null;

            try
            {
                return await ForceDismissDialogAsync(animated);
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Determines whether or not a dialog can be dismissed.
        /// </summary>
        public async Task<bool> CanDismissDialogAsync()
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                return CurrentDialog != null;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Cancels the current displayed dialog as if the back button was tapped.
        /// </summary>
        public async Task CancelDialogAsync()
        {
            // The semaphore is released before cancelling because the cancel path is expected to
            // dismiss through methods that take it again; holding it would make those calls return
            // early.
            await _navigationSemaphore.WaitAsync();
            DialogPage currentDialog;
            try
            {
                // Calling this with no dialog shown throws instead of returning quietly.
                if (CurrentDialog == null)
                    throw new Exception("No dialog presented.");

                currentDialog = CurrentDialog;
            }
            finally
            {
                _navigationSemaphore.Release();
            }

            await currentDialog.CancelAsync();
        }

        /// <summary>
        /// Presents a page modally as an action sheet on top of the current page.
        /// </summary>
        /// <param name="actionSheet">Action sheet to present.</param>
        /// <param name="animated">Whether or not to animate the transition.</param>
        public async Task DisplayActionSheetAsync(ActionSheetPage actionSheet, bool animated = true)
        {
            if (!await _navigationSemaphore.WaitAsync(0)) return;

            try
            {
                if (CurrentActionSheet != null)
                {
                    // A second action sheet is logged and ignored rather than replacing the first.
                    Logging.Log("Action sheet already presented.");
                    return;
                }

                CurrentActionSheet = actionSheet;
                await actionSheet.OnAppearing();
                // The sheet starts offset downward by its sheet height and moves to full screen.
                await AddChild(actionSheet, new Rectangle(0, actionSheet.SheetHeight, Width, Height), new Rectangle(0, 0, Width, Height), animated);
                await actionSheet.OnAppeared();
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Dismisses an action sheet on top of the current page.
        /// </summary>
        /// <param name="animated">Whether or not to animate the transition.</param>
        public async Task<ActionSheetPage> DismissActionSheetAsync(bool animated = true)
        {
            if (!await _navigationSemaphore.WaitAsync(0)) return null;

            try
            {
                if (CurrentActionSheet == null) return null;

                var actionSheet = CurrentActionSheet;
                // Cleared before awaiting so the state already shows no sheet while it animates
                // away.
                CurrentActionSheet = null;

                await actionSheet.OnDisappearing();
                await RemoveChild(actionSheet, new Rectangle(0, 0, Width, Height), new Rectangle(0, actionSheet.SheetHeight, Width, Height), animated);
                await actionSheet.OnDisappeared();

                return actionSheet;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Determines whether or not an action sheet can be dismissed.
        /// </summary>
        public async Task<bool> CanDismissActionSheetAsync()
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                return CurrentActionSheet != null;
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Pops all pages off the navigation stack, leaving only the root page.
        /// </summary>
        public async Task PopToRootAsync()
        {
            // The sheet and modal are dismissed first, without animation, so the page pops below
            // them run against an uncovered stack.
            if (CurrentActionSheet != null) await DismissActionSheetAsync(false);
            if (CurrentModal != null) await PopModalAsync(false);

            // The loop stops on a null pop, which happens when another navigation holds the
            // semaphore, so it may leave more than the root.
            while (_navigationStack.Count > 1 && await PopPageAsync(false) != null) { }
        }

        /// <summary>
        /// Retrieves the current displayed page.
        /// </summary>
        public async Task<PageBase> GetCurrentPageAsync()
        {
            await _navigationSemaphore.WaitAsync();
            try
            {
                // Enumerating a Stack starts at the top, so this returns the most recently pushed
                // page.
                return _navigationStack.FirstOrDefault();
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Listens to when the page has been pushed fully onto the stack.
        /// </summary>
        protected internal override async Task OnPushed()
        {
            // The container forwards each lifecycle step only to its top page, so nested
            // containers pass events down one page at a time.
            await LifecycleStepChanged(page => page.OnPushed());
        }

        /// <summary>
        /// Listens to when the page is in the process of appearing on screen.
        /// </summary>
        protected internal override async Task OnAppearing()
        {
            await LifecycleStepChanged(page => page.OnAppearing());
        }

        /// <summary>
        /// Listens to when the page has fully appeared on screen.
        /// </summary>
        protected internal override async Task OnAppeared()
        {
            await LifecycleStepChanged(page => page.OnAppeared());
        }

        /// <summary>
        /// Listens to when the page is in the process of disappearing on screen.
        /// </summary>
        protected internal override async Task OnDisappearing()
        {
            await LifecycleStepChanged(page => page.OnDisappearing());
        }

        /// <summary>
        /// Listens to when the page has fully disappeared on screen.
        /// </summary>
        protected internal override async Task OnDisappeared()
        {
            await LifecycleStepChanged(page => page.OnDisappeared());
        }

        /// <summary>
        /// Listens to when the page has been popped off the stack.
        /// </summary>
        protected internal override async Task OnPopped()
        {
            await LifecycleStepChanged(page => page.OnPopped());
        }

        /// <summary>
        /// Adds a child page to the view hierarchy.
        /// </summary>
        private async Task AddChild(View child, Rectangle initialBounds, Rectangle finalBounds, bool animated)
        {
            if (animated)
            {
                // Animated children start at the initial bounds and move to the final bounds over
                // 250 ms with cubic-out easing.
                Children.Add(child, initialBounds, AbsoluteLayoutFlags.None);
                await child.LayoutTo(finalBounds, ANIMATION_DURATION_MS, ANIMATION_EASING);
            }
            else
            {
                Children.Add(child, finalBounds, AbsoluteLayoutFlags.None);
                // A zero-length layout still awaits LayoutTo so both branches place the child the
                // same way.
                await child.LayoutTo(finalBounds, 0, ANIMATION_EASING);
            }

            var fullscreenBounds = new Rectangle(0, 0, Width, Height);
            // Full-screen children switch to proportional bounds so they keep filling the page
            // after a resize; others keep absolute bounds.
            if (finalBounds.Equals(fullscreenBounds))
            {
                AbsoluteLayout.SetLayoutBounds(child, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(child, AbsoluteLayoutFlags.All);
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(child, finalBounds);
                AbsoluteLayout.SetLayoutFlags(child, AbsoluteLayoutFlags.None);
            }
        }

        /// <summary>
        /// Removes a child from the view hierarchy.
        /// </summary>
        private async Task RemoveChild(View child, Rectangle initialBounds, Rectangle finalBounds, bool animated)
        {
            if (animated)
            {
                // Proportional flags are dropped so the absolute animation bounds apply during the
                // slide out.
                AbsoluteLayout.SetLayoutFlags(child, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(child, initialBounds);
               await child.LayoutTo(finalBounds, ANIMATION_DURATION_MS, ANIMATION_EASING);
            }

            // Without animation the child is removed straight from its current position.
            Children.Remove(child);
        }

        /// <summary>
        /// Fades a child page within the view hierarchy.
        /// </summary>
        private async Task FadeChild(View child, double opacity, bool animated)
        {
            if (animated)
            {
                await child.FadeTo(opacity, ANIMATION_DURATION_MS);
            }
            else
            {
                child.Opacity = opacity;
            }
        }

        /// <summary>
        /// General-purpose lifecycle step change hook for listening even when pages with multiple steps states are encountered.
        /// </summary>
        private async Task LifecycleStepChanged(Func<PageBase, Task> stepChanged)
        {
            var currentPage = _navigationStack.FirstOrDefault();
            if (currentPage != null)
            {
                await stepChanged(currentPage);
            }
        }

        private async Task AddBackPageToNavigationStack(PageBase backPage)
        {
            // The back page is laid out full screen but not added as a child; it only sits in the
            // stack until revealed.
            AbsoluteLayout.SetLayoutBounds(backPage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backPage, AbsoluteLayoutFlags.All);
            _navigationStack.Push(backPage);
            backPage.SetNavigationBarState(_navigationStack.Count > 1, this is ModalNavigationPage);
            // It runs a complete appear and disappear cycle so its state matches a page that was
            // shown and then covered.
            await backPage.OnAppearing();
            await backPage.OnAppeared();
            await backPage.OnPushed();
            await backPage.OnDisappearing();
            await backPage.OnDisappeared();
        }

        /// <summary>
        /// Forcefully dismisses a dialog on top of the current page.
        /// </summary>
        private async Task<DialogPage> ForceDismissDialogAsync(bool animated) 
        { 
            if (CurrentDialog == null)
                return await Task.FromResult<DialogPage>(null);

            var dialog = CurrentDialog;
            // Cleared before the awaits so a new dialog can be recorded while this one animates
            // out.
            CurrentDialog = null;
            await dialog.OnDisappearing();

            var initialBounds = AbsoluteLayout.GetLayoutBounds(dialog);
            // The dialog slides down from its current bounds to below the screen while the overlay
            // fades out.
            var childAnimationTask = RemoveChild(dialog, initialBounds, new Rectangle(initialBounds.X, Height, initialBounds.Width, initialBounds.Height), animated);

            var dialogOverlay = _lazyDialogOverlay.Value;
            var hideOverlayTask = FadeChild(dialogOverlay, 0, animated);
            await Task.WhenAll(childAnimationTask, hideOverlayTask);
            // The command is cleared so the shared overlay does not cancel this dialog the next
            // time it is shown.
            dialogOverlay.CancelTapGestureRecognizer.Command = null;
            Children.Remove(dialogOverlay);

            await dialog.OnDisappeared();
            await dialog.OnPopped();
            return dialog;
        }

        private async Task ClearCurrentModalStack()
        {
            // Every page above the modal's first page is popped with no animation and stays in the
            // layout until the modal is removed.
            if (CurrentModal._navigationStack.Count > 1)
            {
                while(CurrentModal._navigationStack.Count != 1)
                {
                    var prev = CurrentModal._navigationStack.PeekOrDefault();
                    await prev.OnDisappearing();
                    CurrentModal._navigationStack.Pop();
                    await prev.OnDisappeared();
                    await prev.OnPopped();
                }
            }
        }
    }

    /// <summary>
    /// Dialog overlay UI.
    /// </summary>
    public class DialogOverlay : BoxView
    {
        /// <summary>
        /// Initializes a new instance of the class defining a dialog overlay.
        /// </summary>
        public DialogOverlay()
        {
            BackgroundColor = Colors.DIALOG_BACKGROUND;
            CancelTapGestureRecognizer = new TapGestureRecognizer();
            // The overlay stays in the accessibility tree, so assistive tools can reach it and
            // trigger the cancel tap.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            GestureRecognizers.Add(CancelTapGestureRecognizer);
        }

        /// <summary>
        /// Tap gesture recognized that can be used to cancel the dialog.
        /// </summary>
        public TapGestureRecognizer CancelTapGestureRecognizer { get; private set; }
    }

    /// <summary>
    /// Modal navigation page UI.
    /// </summary>
    public class ModalNavigationPage : NavigationPage
    {
        private PageBase initialPage;

        /// <summary>
        /// Initializes a new instance of the class decribing a modal navigation page.
        /// </summary>
        public ModalNavigationPage(PageBase initialPage) => this.initialPage = initialPage;

        protected internal override async Task OnAppearing()
        {
            // The initial page is stacked only on the first appearing; clearing the field stops a
            // later appearing from pushing it again.
            if (initialPage != null)
            {
                _navigationStack.Push(initialPage);
                initialPage.SetNavigationBarState(false, true);
                Children.Add(initialPage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                initialPage = null;
            }

            // The base call runs after the push so the initial page receives the appearing event
            // itself.
            await base.OnAppearing();
        }
    }

    /// <summary>
    /// No connection page UI.
    /// </summary>
    public class NoConnectionPage : BaseContentPage<NoConnectionPageViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the class describing the no connection page UI.
        /// </summary>
        public NoConnectionPage(Func<Task> onReconnected = null)
        {
            // The no-connection page disables swipe back so it can only be left through its view
            // model.
            HasSwipeBack = false;
            ViewModel = new NoConnectionPageViewModel(onReconnected);
        }

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<bool> ReconnectTask
        {
            get
            {
                return ViewModel.ReconnectTask;
            }
        }
    }

    /// <summary>
    /// Notify me confirmation page UI.
    /// </summary>
    public class NotifyMeConfirmationPage : DialogPage<NotifyMeConfirmationPageViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the class describing the notify me confirmation page UI.
        /// </summary>
        public NotifyMeConfirmationPage(string email) => ViewModel = new NotifyMeConfirmationPageViewModel(email);            
    }

    /// <summary>
    /// Page shown as a dialog over the root page (NavigationPage.DisplayDialogAsync). Its
    /// AbsoluteLayout.LayoutBounds are where it comes to rest; a dialog that sets none fills the
    /// lower half of the screen. Lifecycle steps are handed on to DialogPageViewModel, whose
    /// CancelCommand is what a tap outside the dialog runs.
    /// </summary>
    public class DialogPage : XamlContentPage
    {
        public DialogPageViewModel DialogPageViewModel { get; protected set; }

        /// <summary>
        /// Dismisses the dialog as if it had been cancelled (back button).
        /// </summary>
        public virtual Task CancelAsync() => DialogPageViewModel.CancelAsync();

        protected internal override async Task OnPushed()
        {
            await base.OnPushed();
            await DialogPageViewModel.OnPushed();
        }

        protected internal override async Task OnAppearing()
        {
            // Runs before DisplayDialogAsync reads the bounds; AutoSize (negative) width or
            // height means the dialog chose none.
            var bounds = AbsoluteLayout.GetLayoutBounds(this);
            if (bounds.Width < 0 || bounds.Height < 0)
            {
                var host = PageFlowManager.RootPage;
                AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, host.Height / 2, host.Width, host.Height / 2));
            }

            await base.OnAppearing();
            await DialogPageViewModel.OnAppearing();
        }

        protected internal override async Task OnAppeared()
        {
            await base.OnAppeared();
            await DialogPageViewModel.OnAppeared();
        }

        protected internal override async Task OnDisappearing()
        {
            await base.OnDisappearing();
            await DialogPageViewModel.OnDisappearing();
        }

        protected internal override async Task OnDisappeared()
        {
            await base.OnDisappeared();
            await DialogPageViewModel.OnDisappeared();
        }

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            await DialogPageViewModel.OnPopped();
        }
    }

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
