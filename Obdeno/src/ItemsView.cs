using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// ContentProperty lets XAML place a DataTemplate directly inside the element and have it
	/// assigned to Template.
	/// </summary>
	[ContentProperty(nameof(Template))]
	public class ItemsView<T> : StackLayout
	{
		public ObservableCollection<T> Source
		{
			get => (ObservableCollection<T>)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public DataTemplate Template
		{
			get => (DataTemplate)GetValue(TemplateProperty);
			set => SetValue(TemplateProperty, value);
		}

		/// <summary>
		/// Views are cached by position and reused with a new BindingContext, so a view is created
		/// only when the count grows past the cache size.
		/// </summary>
		readonly List<View> _views = new List<View>();

		/// <summary>
		/// Allows one insert at a time and is released only after the main thread has applied the
		/// batch, so the next insert reads an up-to-date Children.Count.
		/// </summary>
		readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

		public static readonly BindableProperty SourceProperty = BindableProperty.Create(
			nameof(Source),
			typeof(ObservableCollection<T>),
			typeof(ItemsView<T>),
			null,
			BindingMode.OneWay,
			null,
			(bindable, oldValue, newValue) =>
				((ItemsView<T>)bindable).OnSourceChanged((ObservableCollection<T>)oldValue,
					(ObservableCollection<T>)newValue));

		public static readonly BindableProperty TemplateProperty = BindableProperty.Create(
			nameof(Template),
			typeof(DataTemplate),
			typeof(ItemsView<T>),
			null,
			BindingMode.OneWay);

		async void InsertChildren(int index, IList items)
		{
			if (Template == null || items == null || items.Count == 0)
			{
				return;
			}

			await _semaphore.WaitAsync();

			// An index of -1 means append. Example: with 3 children and 2 items, index becomes 3
			// and resultedViewsCount becomes 5.
			if (index == -1)
			{
				index = Children.Count;
			}

			// The items go in at index and the children after them move down, so inserting 2 items
			// at index 1 into 5 children leaves 7 children.
			var resultedViewsCount = Children.Count + items.Count;

			Device.BeginInvokeOnMainThread(() =>
			{
				PrepareToDisplay(items, index, resultedViewsCount);
				SyncViews(resultedViewsCount);

				_semaphore.Release();
			});
		}

		/// <summary>
		/// Grows the cache to the needed size first, then rebinds positions index through
		/// resultedViewsCount - 1: the positions after the new items take the items that stood
		/// items.Count places earlier, last first, and the new items fill their own positions.
		/// </summary>
		void PrepareToDisplay(IList items, int index, int resultedViewsCount)
		{
			for (var o = _views.Count; o < resultedViewsCount; o++)
			{
				var view = CreateItemView();
				_views.Add(view);
			}

			for (var i = resultedViewsCount - 1; i >= index + items.Count; i--)
			{
				_views[i].BindingContext = _views[i - items.Count].BindingContext;
			}

			for (var i = index; i < index + items.Count; i++)
			{
				_views[i].BindingContext = items[i - index];
			}
		}

		/// <summary>
		/// Adds cached views until the count is reached, then removes from the end. Removing from
		/// the end keeps the earlier indices valid.
		/// </summary>
		void SyncViews(int resultedViewsCount)
		{
			for (var i = Children.Count; i < resultedViewsCount; i++)
			{
				Children.Add(_views[i]);
			}

			for (var i = Children.Count - 1; i >= resultedViewsCount; i--)
			{
				Children.RemoveAt(i);
			}
		}

		View CreateItemView()
		{
			return (View)Template.CreateContent();
		}

		/// <summary>
		/// Each removed view also leaves the cache, so the cached view at a position stays the
		/// child at that position; the later children move down into index.
		/// </summary>
		void RemoveChildren(int index, IList items)
		{
			foreach (T unused in items)
			{
				Children.RemoveAt(index);
				_views.RemoveAt(index);
			}
		}

		void OnSourceChanged(ObservableCollection<T> oldValue, ObservableCollection<T> newValue)
		{
			// Unhooks the old collection so its changes stop reaching this view and drops its
			// views, then shows the new collection's existing items from position 0.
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

		void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Collection events can arrive on any thread, so handling moves to the main thread
			// before Children is touched.
			Device.BeginInvokeOnMainThread(() => OnSourceCollectionChanged(e));
		}

		void OnSourceCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						InsertChildren(e.NewStartingIndex, e.NewItems);
						break;
					}
				case NotifyCollectionChangedAction.Remove:
					{
						RemoveChildren(e.OldStartingIndex, e.OldItems);
						break;
					}
				case NotifyCollectionChangedAction.Replace:
					{
						RemoveChildren(e.OldStartingIndex, e.OldItems);
						InsertChildren(e.NewStartingIndex, e.NewItems);
						break;
					}
				case NotifyCollectionChangedAction.Reset:
					{
						Children.Clear();
						break;
					}
				default:
					{
						break;
					}
			}
		}
	}
}
