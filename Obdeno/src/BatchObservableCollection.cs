using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// ObservableCollection that adds a range of items with a single change notification.
    /// </summary>
    public class BatchObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Appends the items and raises one Add event for all of them; nothing is raised for an
        /// empty range.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            var added = items.ToList();
            if (added.Count == 0)
                return;

            CheckReentrancy();
            var startingIndex = Count;
            foreach (var item in added)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startingIndex));
        }

        /// <summary>
        /// Removes each item that is in the collection, raising a Remove event with its position
        /// for each, since the items need not be next to each other.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Remove(item);
        }
    }
}
