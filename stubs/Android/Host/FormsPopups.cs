// Part of the Android stand-in's renderer: shows Page.DisplayAlert, DisplayActionSheet and DisplayPromptAsync as dialogs.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android
{
    /// <summary>
    /// Listens for the dialog requests Xamarin.Forms pages send, as the Android platform does; the
    /// newest open dialog is the one on screen. Choosing a button or cancelling completes the
    /// awaiting call.
    /// </summary>
    internal sealed class FormsPopups
    {
        private readonly List<Popup> _open = new List<Popup>();

        public Popup Top => _open.LastOrDefault();

        public void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(ActionSheet(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(Prompt(args)));
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        /// <summary>
        /// The back key: cancels the dialog on screen.
        /// </summary>
        public void CancelTop()
        {
            var popup = Top;
            if (popup == null) return;
            _open.Remove(popup);
            popup.Cancel();
        }

        private void Open(Popup popup)
        {
            _open.Add(popup);
        }

        private void Add(Popup popup, string text, System.Action choose)
        {
            if (text == null) return;
            popup.Buttons.Add((text, () =>
            {
                _open.Remove(popup);
                choose();
            }));
        }

        private Popup Alert(AlertArguments args)
        {
            var popup = new Popup { Kind = "Alert", Title = args.Title, Message = args.Message, Cancel = () => args.SetResult(false) };
            Add(popup, args.Accept, () => args.SetResult(true));
            Add(popup, args.Cancel, () => args.SetResult(false));
            return popup;
        }

        private Popup ActionSheet(ActionSheetArguments args)
        {
            var popup = new Popup { Kind = "Action sheet", Title = args.Title, Cancel = () => args.SetResult(null) };
            foreach (var button in args.Buttons ?? Enumerable.Empty<string>())
                Add(popup, button, () => args.SetResult(button));
            Add(popup, args.Destruction, () => args.SetResult(args.Destruction));
            Add(popup, args.Cancel, () => args.SetResult(args.Cancel));
            return popup;
        }

        private Popup Prompt(PromptArguments args)
        {
            var popup = new Popup
            {
                Kind = "Prompt",
                Title = args.Title,
                Message = args.Message,
                HasEntry = true,
                Placeholder = args.Placeholder,
                Value = args.InitialValue ?? string.Empty,
                Cancel = () => args.SetResult(null)
            };
            Add(popup, args.Accept, () => args.SetResult(popup.Value));
            Add(popup, args.Cancel, () => args.SetResult(null));
            return popup;
        }
    }
}
