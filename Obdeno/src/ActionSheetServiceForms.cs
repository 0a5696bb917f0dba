/*
 * Each typed Display method funnels into the generic DisplayItems, which wraps the items in a view
 * model, attaches the optional dismissed handler to the page's Dismissed event and hands the page
 * to the root NavigationPage. Dismissing, displaying and the can-dismiss check are all forwarded
 * to that same host, so every sheet shown here goes through one shared navigation state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Shows action sheets (ActionSheetPage) over the root page, one at a time. Choosing an item
    /// marks it selected, runs the given command with it and closes the sheet; the dismissed
    /// action runs once the sheet has gone.
    /// </summary>
    public class ActionSheetServiceForms : IActionSheetService
    {
        /// <summary>
        /// Read anew on each access and not cached, so every call goes to whatever page
        /// PageFlowManager.RootPage holds at that moment.
        /// </summary>
        private static NavigationPage Host => PageFlowManager.RootPage;

        public Task DisplaySimpleActionSheet(IEnumerable<ActionSheetItemViewModel> items, Action<ActionSheetItemViewModel> command, string caption, EventHandler dismissedAction)
        {
            return DisplayItems(items, command, caption, dismissedAction);
        }

        public Task DisplaySizeActionSheet(IEnumerable<SizeItemViewModel> items, Action<SizeItemViewModel> command, string caption, EventHandler dismissedAction)
        {
            return DisplayItems(items, command, caption, dismissedAction);
        }

        public Task DisplayColorActionSheet(IEnumerable<ColorItemViewModel> items, Action<ColorItemViewModel> command, string caption, EventHandler dismissedAction)
        {
            return DisplayItems(items, command, caption, dismissedAction);
        }

        public Task DisplayProductActionSheet(IEnumerable<ProductItemViewModel> items, Action<ProductItemViewModel> command, string title)
        {
            // Product sheets pass no dismissed action, so nothing is attached to the page's
            // Dismissed event.
            return DisplayItems(items, command, title, null);
        }

        public Task DisplayEnsembleProductActionSheet(IEnumerable<SizeItemViewModel> items, EnsembleProduct product)
        {
            // With a null command, ValueResultCommand stays null and a choice runs no caller code.
            // The caption is the product's name, or null when product.Product is null.
            return DisplayItems(items, null, product.Product?.Name, null);
        }

        public Task<ActionSheetPage> DismissActionSheetAsync() => Host.DismissActionSheetAsync();

        public Task DisplayActionSheetAsync(ActionSheetPage actionSheet) => Host.DisplayActionSheetAsync(actionSheet);

        public Task<bool> CanDismissActionSheetAsync() => Host.CanDismissActionSheetAsync();

        private Task DisplayItems<T>(IEnumerable<T> items, Action<T> command, string caption, EventHandler dismissedAction)
            where T : ActionSheetItemViewModel
        {
            // The items are copied into a new ObservableCollection, so later changes to the
            // caller's sequence do not reach the sheet. Auto-dismiss is set for every sheet built
            // here.
            var viewModel = new ActionSheetPageViewModel<T>
            {
                ActionSheetTitle = caption,
                Items = new ObservableCollection<T>(items),
                ValueResultCommand = command == null ? null : new Command<T>(command),
                AutoDismissOnItemSelected = true
            };

            var actionSheet = new ActionSheetPage(viewModel);
            // The handler is attached before the page is shown, so it cannot miss Dismissed, which
            // the page raises from OnDisappeared.
            if (dismissedAction != null)
                actionSheet.Dismissed += dismissedAction;

            // The returned task is the host's display task, not the choice; the chosen item
            // reaches the caller only through the command.
            return DisplayActionSheetAsync(actionSheet);
        }
    }
}
