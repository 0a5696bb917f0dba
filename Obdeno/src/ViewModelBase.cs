/*
 * Base for all view models here. It supplies the localization service and property-change
 * notification, and SetProperty stores a value and notifies bindings only when the value actually
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obdeno
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        //Localization
        public ILocalizationService Localized => AppContainer.Resolve<ILocalizationService>();

        //Property bound members
        public event PropertyChangedEventHandler PropertyChanged;

        protected internal virtual void RaisePropertyChanged([CallerMemberName] string fieldName = "")
        {
            // Copying the handler first means a subscriber leaving between the check and the call
            // cannot cause a null call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(fieldName));
        }

        protected internal virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName= "")
        {
            // The static Equals handles nulls; an equal value returns false and raises no
            // notification.
            if (Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);

            return true;
        }
    }
}
