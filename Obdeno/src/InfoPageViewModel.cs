/*
 * Holds a titled list of link items for an info page; replacing Items goes through SetProperty,
 * while Title is a plain auto-property.
 */
using System.Collections.ObjectModel;

namespace Obdeno
{
    public class InfoPageViewModel : PageViewModel
    {
        private ObservableCollection<LinkItemViewModel> _items;
        public ObservableCollection<LinkItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public string Title { get; set; }

        public InfoPageViewModel() : base()
        {
        }
    }
}
