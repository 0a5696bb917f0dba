/*
 * Holds the bindable state of one menu entry and routes taps to a Tapped event. The constructor
 * sets TappedCommand to a Command over HandleTapped. As a result, a bound command, RaiseTapped and
 * any subclass override all pass through the same virtual method, which ends in OnTapped.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Menu item definition used with the hamburger button.  The title is the text seen in a table cell.
	/// RaiseTapped raises Tapped as if the item had been tapped.
	/// </summary>
	public class MenuItemDefinition : BindableObject
	{
		bool _requiresAuthentication;

		public MenuItemDefinition()
		{
			TappedCommand = new Command(HandleTapped);
		}

		public event EventHandler Tapped;

		protected void OnTapped()
		{
			Tapped?.Invoke(this, EventArgs.Empty);
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);
			set => SetValue(IsVisibleProperty, value);
		}

		/// <summary>
		/// This is a plain field rather than a BindableProperty, so it cannot be a binding target.
		/// It raises PropertyChanged only when the value actually changes.
		/// </summary>
		public bool RequiresAuthentication
		{
			get => _requiresAuthentication;
			set
			{
				if (_requiresAuthentication != value)
				{
					_requiresAuthentication = value;
					OnPropertyChanged(nameof(RequiresAuthentication));
				}
			}
		}

		public int BadgeValue
		{
			get => (int)GetValue(BadgeValueProperty);
			set => SetValue(BadgeValueProperty, value);

		}

		/// <summary>
		/// This property is settable, so replacing it detaches the built-in command, while
		/// RaiseTapped still reaches HandleTapped directly.
		/// </summary>
		public ICommand TappedCommand
		{
			get => (ICommand)GetValue(TappedCommandProperty);
			set => SetValue(TappedCommandProperty, value);
		}

		public void RaiseTapped()
		{
			HandleTapped();
		}

		protected virtual void HandleTapped()
		{
			OnTapped();
		}

		/// <summary>
		/// The defaults are a badge of 0, an empty title and IsVisible true. TappedCommand has no
		/// default and is filled in by the constructor.
		/// </summary>
		public static readonly BindableProperty BadgeValueProperty =
			BindableProperty.Create("BadgeValue", typeof(int), typeof(MenuItemDefinition), 0);

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(nameof(Title), typeof(string), typeof(MenuItemDefinition), string.Empty);

		public static readonly BindableProperty TappedCommandProperty =
			BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(MenuItemDefinition));

		public static readonly BindableProperty IsVisibleProperty =
			BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(MenuItemDefinition), true);
	}
}
