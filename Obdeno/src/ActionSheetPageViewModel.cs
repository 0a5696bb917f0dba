/*
 * Backs an action sheet whose items are ActionSheetItemViewModel subclasses. Tapping an item runs
 * ValueSelectedCommand, which makes it the only selected item and hands it to the caller-supplied
 * ValueResultCommand. When AutoDismissOnItemSelected is set, it then closes the sheet through
 * ActionSheetService after a short pause.
 */
using Akavache;
using Obdeno;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class ActionSheetPageViewModel<TValueModel> : PageViewModel where TValueModel : ActionSheetItemViewModel
    {
        private string _actionSheetTitle;
        private ObservableCollection<TValueModel> _items;
        private int _itemsGridColumnsCount;

        public string ActionSheetTitle
        {
            get { return _actionSheetTitle; }
            set { SetProperty(ref _actionSheetTitle, value); }
        }

        public ICommand CloseCommand => new Command(CloseActionSheet);

        public ICommand ValueSelectedCommand => new Command<TValueModel>(OnValueSelected);

        public Command<TValueModel> ValueResultCommand { get; set; }

        public ObservableCollection<TValueModel> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public int ItemsGridColumnsCount
        {
            get { return _itemsGridColumnsCount; }
            set { SetProperty(ref _itemsGridColumnsCount, value); }
        }
        public bool AutoDismissOnItemSelected { get; set; }

        /// <summary>
        /// Waits 500 ms before asking ActionSheetService to dismiss. A failure in either step goes
        /// to App.HandleException with a localized message, because an async void caller cannot
        /// observe it.
        /// </summary>
        public async void CloseActionSheet()
        {
            try
            {
                await Task.Delay(500);
                await ActionSheetService.DismissActionSheetAsync();
            }
            catch (Exception ex)
            {
                App.HandleException(Localized["UnableToLoadPageContent"], ex);
            }
        }

        /// <summary>
        /// Items must be set before this runs. Every item is cleared first so only the tapped one
        /// stays selected. The result command is skipped when it is null or when CanExecute rejects
        /// the item.
        /// </summary>
        protected void OnValueSelected(TValueModel valueModel)
        {
            foreach (var value in _items)
                value.IsSelected = false;

            valueModel.IsSelected = true;

            var result = ValueResultCommand;

            if (result != null && result.CanExecute(valueModel))
                result.Execute(valueModel);

            if (AutoDismissOnItemSelected)
                CloseActionSheet();
        }
    }
}
