/*
 * Lays children out in a two-column grid of fixed-height cells and keeps them in step with an
 * observable Source collection, with one view per item made from Template or from the item's own
 * template. Add and Remove events each start an async batch gated by a one-permit semaphore, so
 * only one batch at a time builds views into the shared pending list and applies them. Reset also
 * waits its turn before clearing. Each batch ends on the main thread: it inserts or removes
 * children, places those from the changed index onward, re-enables invalidation and raises
 * ItemsLoaded. OnMeasure reports the full width constraint and a height derived from the row
 * count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public class CustomizableLayout<T> : CustomizableLayout
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(propertyName: nameof(Source),
            returnType: typeof(ObservableCollection<T>),
            declaringType: typeof(CustomizableLayout<T>),
            defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((CustomizableLayout<T>) bindable).OnSourceChanged((ObservableCollection<T>) oldValue,
                    (ObservableCollection<T>) newValue));

        /// <summary>
        /// Views built for the batch in progress. PrepareToDisplay fills it, possibly off the main
        /// thread, and SyncViews reads it on the main thread, so the semaphore must be held across
        /// both steps.
        /// </summary>
        private readonly List<View> _pendingViews = new List<View>();
        /// <summary>
        /// One permit: each insert, remove or reset batch holds it from its start until its
        /// main-thread step releases it, so batches apply one after another in the order they
        /// acquire it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Starts false, so InvalidateLayout calls are ignored until the first batch has been
        /// placed; LayoutChildren(int) clears it while positioning and sets it again afterwards.
        /// </summary>
        private bool _isInvalidateLayoutEnabled;

        public ObservableCollection<T> Source
        {
            get => (ObservableCollection<T>) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Row count rounds up over two columns: 5 children give (5 - 1) / 2 + 1 = 3 rows and
        /// height 3 * (ItemHeight + VerticalSpacing), and zero children give height 0. The width
        /// constraint is passed back unchanged.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var childrenCount = Children.Count;
            var itemsInRowCount = 2;
            var rowsCount = childrenCount > 0 ? (childrenCount - 1) / itemsInRowCount + 1 : 0;
            var height = rowsCount * (ItemHeight + VerticalSpacing);
            return new SizeRequest(new Size(widthConstraint, height));
        }

        /// <summary>
        /// Returns to its caller at the first await; the children change later, on the main thread,
        /// once any earlier batch has released the semaphore.
        /// </summary>
        private async void InsertChildren(int index, IList items)
        {
            if (Template == null || items == null || items.Count == 0)
            {
                return;
            }

            await _semaphore.WaitAsync();

            // -1 is the starting index a collection event gives when it reports no position; here
            // it means append at the end.
            if (index == -1)
            {
                index = Children.Count;
            }

            // On iOS the views are created on the main thread together with the insertion;
            // elsewhere they are created on a separate task and only inserted on the main thread.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PrepareToDisplay(items);
                    // Children.Count is read here, before insertion, so the target count is the
                    // current count plus the batch: 4 children plus 2 items gives 6, and the trim
                    // loop in SyncViews then removes nothing.
                    SyncViews(index, Children.Count + items.Count);
                    LayoutChildren(index);
                    // Released inside the main-thread callback so the next batch cannot overwrite
                    // _pendingViews before this one is inserted.
                    _semaphore.Release();
                });
            }
            else
            {
                await Task.Factory.StartNew(() => { PrepareToDisplay(items); });

                Device.BeginInvokeOnMainThread(() =>
                {
                    SyncViews(index, Children.Count + items.Count);
                    LayoutChildren(index);
                    _semaphore.Release();
                });
            }
        }

        /// <summary>
        /// Removes items.Count children starting at the event's old index, on the main thread and
        /// while holding the semaphore, then repositions every child from that index on.
        /// </summary>
        private async void RemoveChildren(int index, IList items)
        {
            if (Template == null || items == null || items.Count == 0)
            {
                return;
            }

            await _semaphore.WaitAsync();
            Device.BeginInvokeOnMainThread(() =>
            {
                // Calls the int overload, passing the end of the removed range.
                RemoveChildren(index, index + items.Count);
                LayoutChildren(index);
                _semaphore.Release();
            });
        }

        private void PrepareToDisplay(IList items)
        {
            _pendingViews.Clear();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var view = CreateItemView(item);
                view.BindingContext = item;
                _pendingViews.Add(view);
            }
        }

        private void SyncViews(int index, int resultViewsCount)
        {
            // The batch goes in at its index, and the children after it move down.
            for (var i = 0; i < _pendingViews.Count; i++)
            {
                Children.Insert(index + i, _pendingViews[i]);
            }

            // Removing from the end drops only children past the count, never an inserted one.
            for (var i = Children.Count - 1; i >= resultViewsCount; i--)
            {
                Children.RemoveAt(i);
            }
        }

        /// <summary>
        /// Each pass removes at firstIndex because the following children shift down into it:
        /// removing 3 from index 2 deletes whatever child is at index 2 three times. The bound
        /// check stops deleting once no child is left at that index, and an index of -1 removes
        /// nothing.
        /// </summary>
        private void RemoveChildren(int firstIndex, int lastIndex)
        {
            if (firstIndex == -1)
            {
                return;
            }

            for (var i = firstIndex; i < lastIndex; i++)
            {
                if (firstIndex < Children.Count)
                {
                    Children.RemoveAt(firstIndex);
                }
            }
        }

        /// <summary>
        /// A bound item implementing ICustomTemplateContext with a non-null Template gets a view
        /// from its own template; every other item uses the layout's Template, which InsertChildren
        /// has already checked is set.
        /// </summary>
        private View CreateItemView(object context)
        {
            if (context is ICustomTemplateContext customContext && customContext.Template != null)
            {
                return (View) customContext.Template.CreateContent();
            }

            return (View) Template.CreateContent();
        }

        /// <summary>
        /// Children before index keep their cell, since a cell depends only on list position.
        /// Example: Width 300 and HorizontalSpacing 10 give itemWidth 145 and a right-column x of
        /// 155, so child 3 lands at (155, ItemHeight + VerticalSpacing).
        /// </summary>
        private void LayoutChildren(int index)
        {
            _isInvalidateLayoutEnabled = false;
            var verticalSpacing = VerticalSpacing;
            var horizontalSpacing = HorizontalSpacing;
            var itemHeight = ItemHeight;
            var itemWidth = (Width - horizontalSpacing) / 2;
            var childrenCount = Children.Count;
            var rightColumnShift = itemWidth + horizontalSpacing;
            var rowShift = itemHeight + verticalSpacing;
            // Math.Max turns a negative index such as -1 into a start at the first child.
            for (var i = Math.Max(index, 0); i < childrenCount; i++)
            {
                var child = Children[i];
                var x = i % 2 * rightColumnShift;
                var y = i / 2 * rowShift;
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, itemWidth, itemHeight));
            }

            // Invalidation is re-enabled before one explicit InvalidateLayout, so requests raised
            // while placing are dropped and the pass issues a single one.
            _isInvalidateLayoutEnabled = true;
            InvalidateLayout();
            OnItemsLoaded();
        }

        /// <summary>
        /// Drops invalidation requests while _isInvalidateLayoutEnabled is false, including every
        /// request made before the first batch is laid out.
        /// </summary>
        protected override void InvalidateLayout()
        {
            if (_isInvalidateLayoutEnabled)
            {
                base.InvalidateLayout();
            }
        }

        /// <summary>
        /// Detaches the old collection and clears its views before filling from the new one at
        /// index 0. The new collection is subscribed through Source, which already holds newValue
        /// when this property-changed callback runs.
        /// </summary>
        private void OnSourceChanged(ObservableCollection<T> oldValue, ObservableCollection<T> newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= SourceCollectionChanged;
                Children.Clear();
            }

            if (newValue != null)
            {
                InsertChildren(0, newValue);
                Source.CollectionChanged += SourceCollectionChanged;
            }
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSourceCollectionChanged(e);
        }

        /// <summary>
        /// Remove and Add start their own batches. Reset waits for any batch in progress, so it
        /// clears only between batches. Other actions, such as Replace and Move, leave the children
        /// as they are.
        /// </summary>
        private async void OnSourceCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    RemoveChildren(e.OldStartingIndex, e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Add:
                    InsertChildren(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    await _semaphore.WaitAsync();
                    Children.Clear();
                    _semaphore.Release();
                    break;
            }
        }
    }

    /// <summary>
    /// Two-column grid of equally sized items, ItemHeight tall, with the given spacings between
    /// them; CustomizableLayout&lt;T&gt; fills it from its Source with Template.
    /// </summary>
    public abstract class CustomizableLayout : Layout<View>
    {
        public static readonly BindableProperty TemplateProperty =
            BindableProperty.Create(nameof(Template), typeof(DataTemplate), typeof(CustomizableLayout));

        /// <summary>
        /// The height and both spacings default to 0, so with nothing set the items touch each
        /// other and have zero height.
        /// </summary>
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(CustomizableLayout), 0d);

        public static readonly BindableProperty VerticalSpacingProperty =
            BindableProperty.Create(nameof(VerticalSpacing), typeof(double), typeof(CustomizableLayout), 0d);

        public static readonly BindableProperty HorizontalSpacingProperty =
            BindableProperty.Create(nameof(HorizontalSpacing), typeof(double), typeof(CustomizableLayout), 0d);

        public DataTemplate Template
        {
            get => (DataTemplate)GetValue(TemplateProperty);
            set => SetValue(TemplateProperty, value);
        }

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public double VerticalSpacing
        {
            get => (double)GetValue(VerticalSpacingProperty);
            set => SetValue(VerticalSpacingProperty, value);
        }

        public double HorizontalSpacing
        {
            get => (double)GetValue(HorizontalSpacingProperty);
            set => SetValue(HorizontalSpacingProperty, value);
        }

        /// <summary>
        /// Raised each time a batch of items has been placed.
        /// </summary>
        public event EventHandler ItemsLoaded;

        protected void OnItemsLoaded() => ItemsLoaded?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Child i goes to column i % 2 of row i / 2.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Framework layout passes use this method, which honors the x and y offset; the
            // generic subclass's LayoutChildren(int) is a separate overload that places children
            // from the origin.
            var itemWidth = (width - HorizontalSpacing) / 2;
            for (var i = 0; i < Children.Count; i++)
            {
                var column = i % 2 * (itemWidth + HorizontalSpacing);
                var row = i / 2 * (ItemHeight + VerticalSpacing);
                // With x = y = 8, width 200, HorizontalSpacing 0, VerticalSpacing 0 and ItemHeight
                // 50, child 1 gets the rectangle (108, 8, 100, 50).
                LayoutChildIntoBoundingRegion(Children[i], new Rectangle(x + column, y + row, itemWidth, ItemHeight));
            }
        }
    }
}
