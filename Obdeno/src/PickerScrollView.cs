/*
 * A vertical picker wheel built on a ScrollView: the bound Items become a stack of styled labels
 * with two empty labels at each end, and a scroll offset maps to an item index by dividing it by a
 * cached row height. While the user scrolls, rows fade with their distance from the viewport
 * center. ScrollToClosestItem snaps to the nearest row, marks that view model selected and runs
 * SelectionChangedCommand. ScrollToSelectedItemWhenReady defers the first jump to the selected row
 * until the next content size change, when the labels have been measured.
 */
using System;
using Xamarin.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    public class PickerScrollView : Xamarin.Forms.ScrollView
    {
        private const string PICKER_LABEL_STYLE = "PickerScrollViewValue";

        private StackLayout _itemsList;
        
        /// <summary>
        /// Zero means the row height is not yet measured; SetItems resets it so a new list is
        /// measured again.
        /// </summary>
        private double _itemHeight = 0;

        /// <summary>
        /// Armed by ScrollToSelectedItemWhenReady and cleared only after the deferred scroll
        /// completes without an exception.
        /// </summary>
        private bool _canScrollToSelectedItem;

        public PickerScrollView()
        {
            _itemsList = new StackLayout();
            Content = _itemsList;

            Scrolled += OnScrolled;
        }

        public async void ScrollToClosestItem()
        {
            try
            {
                // Example: with ScrollY 130 and ItemHeight 50, 2.6 rounds to index 3.
                var currentCentralItemIndex = GetClosestItemIndex(ScrollY);
                ChangeSelectedItem(currentCentralItemIndex);
                // The child at this index is padding-shifted: putting child i at the top leaves
                // Items[i] (child i+2) two rows below it.
                await ScrollToAsync(_itemsList.Children[currentCentralItemIndex], ScrollToPosition.Start, animated: true);
                
                // when we scroll by code there's no Scrolled event called, so we manually update opacity each time
                UpdateOpacity(ScrollY);
            }
            catch (Exception e)
            {
                Logging.LogError("excption in picker scrolling to closest item", e);
            }
        }

        public void ScrollToSelectedItemWhenReady()
        {
            _canScrollToSelectedItem = true;
        }

        public Command<ActionSheetItemViewModel> SelectionChangedCommand
        {
            get => (Command<ActionSheetItemViewModel>) GetValue(SelectionChangedCommandProperty);
            set => SetValue(SelectionChangedCommandProperty, value);
        }

        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(
                nameof(SelectionChangedCommand),
                typeof(Command<ActionSheetItemViewModel>), typeof(PickerScrollView), 
                defaultValue: default(Command<ActionSheetItemViewModel>),
                BindingMode.OneWay);
        
        public IEnumerable<ActionSheetItemViewModel> Items
        {
            get => (IEnumerable<ActionSheetItemViewModel>) GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(
                nameof(Items),
                typeof(IEnumerable<ActionSheetItemViewModel>), typeof(PickerScrollView), defaultValue: default(IEnumerable<ActionSheetItemViewModel>),
                BindingMode.OneWay,
                propertyChanging: OnItemsChanged);
        
        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as PickerScrollView).SetItems(newValue as IEnumerable<ActionSheetItemViewModel>);
        }

        private double ItemHeight
        {
            get
            {
                if (_itemHeight == 0)
                {
                    // Child 0 is always an empty padding label, so its measured height plus the
                    // stack spacing gives the row pitch; this only holds after layout has sized
                    // the children.
                    _itemHeight = _itemsList.Children[0].Height + _itemsList.Spacing;
                }
                    
                return _itemHeight;
            }
        }
        
        protected override async void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            
            // ContentSize changes once the labels have been laid out, which makes ItemHeight valid
            // for the deferred scroll.
            if ((propertyName == ContentSizeProperty.PropertyName) && _canScrollToSelectedItem)
            {
                try
                {
                    await ScrollToSelectedItem();
                    _canScrollToSelectedItem = false;
                }
                catch (Exception e)
                {
                    Logging.LogError("exception in PickerScrollView property changed", e);
                }
            }            
        }

        private async Task ScrollToSelectedItem()
        {
            // Example: if the selected item is at index 3 and ItemHeight is 50, the offset is 150,
            // which puts child 3 at the top and the selected item two rows lower.
            var scrollTo = Items.ToList().FindIndex(x => x.IsSelected) * ItemHeight;
            
            await ScrollToAsync(0, scrollTo, animated: false);
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            UpdateOpacity(e.ScrollY);
        }

        private void UpdateOpacity(double y)
        {
            var firstVisibleItem = GetClosestItemIndex(y);
            // The loop starts from the index closest to this offset and updates at most five
            // children, clipped to the child count.
            var viewportCenter = y + Height / 2;
            for (int i = firstVisibleItem; i < firstVisibleItem + 5 && i < _itemsList.Children.Count(); i ++)
            {
                var item = _itemsList.Children[i];
                var currentDistanceFromCenter = Math.Abs(item.Y + item.Height / 2 - viewportCenter);
                // Example: with Height 250, a row centered in the viewport gets opacity 1, and a
                // row 125 from the center gets 1 - 0.75 = 0.25.
                var opacity = 1 - currentDistanceFromCenter / Height * 1.5;
                item.Opacity = opacity;
            }
        }

        private int GetClosestItemIndex(double y)
        {
            var approxIndex = (int)Math.Round(y / ItemHeight);
            // The index is clamped to the Items range, not the child count, so it never reaches
            // the trailing padding labels.
            return Clamp(approxIndex, 0, Items.Count() - 1);
        }

        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private void ChangeSelectedItem(int index)
        {
            var currentlySelectedItem = Items.FirstOrDefault(x => x.IsSelected);
            // Clearing the old selection first keeps at most one item marked, as long as that rule
            // held before.
            if (currentlySelectedItem != null) currentlySelectedItem.IsSelected = false;
            var itemToMakeSelected = Items.ElementAt(index);
            
            itemToMakeSelected.IsSelected = true;

            SelectionChangedCommand.Execute(itemToMakeSelected);
        }
        
        
        private void SetItems(IEnumerable<ActionSheetItemViewModel> items)
        {
            _itemHeight = 0;
            // Children are rebuilt from scratch on every Items change, so the labels never mirror
            // later changes to the same collection.
            _itemsList.Children.Clear();
            // add empty fields so that we can start the scroll with the first item in the middle
            _itemsList.Children.Add(CreateLabel());
            _itemsList.Children.Add(CreateLabel());
            foreach (var item in items)
            {
                _itemsList.Children.Add(CreateLabel(item.Value));
            }
            // add empty fields so we can finish the scroll with the last item in the middle
            _itemsList.Children.Add(CreateLabel());
            _itemsList.Children.Add(CreateLabel());
        }

        private Label CreateLabel(string text = null)
        {
            var label = new Label(){ Text = text ?? string.Empty };
            // The style is looked up by key in the application resources each time a label is
            // created.
            label.Style = (Style)App.CurrentApp.Resources[PICKER_LABEL_STYLE];
            label.HorizontalOptions = LayoutOptions.FillAndExpand;

            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            
            return label;
        }

    }
}
