/*
 * An action sheet item holding a string Value plus selection and enabled flags, both set through
 * SetProperty. Items start enabled and unselected.
 */
namespace Obdeno
{
    public class ActionSheetItemViewModel : ViewModelBase
    {
        private bool _isSelected;
        private bool _isEnabled = true;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public string Value { get; set; }
    }
}
