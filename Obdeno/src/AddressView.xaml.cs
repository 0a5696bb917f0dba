/*
 * Keeps an address form's view model informed as the user edits it. Every entry and the state
 * picker call the view model's validity check on each change, and the zip code entry first asks
 * the view model to look up the state. When a new view model becomes the binding context, its
 * Reset event is wired to this view's Reset, so the view model can clear the entries.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
	public partial class AddressView : ContentView
	{
		readonly ObdenoLabeledEntry _addressNameEntry;
		readonly ObdenoLabeledEntry _firstNameEntry;
		readonly ObdenoLabeledEntry _lastNameEntry;
		readonly ObdenoLabeledEntry _streetAddressEntry;
		readonly ObdenoLabeledEntry _zipCodeEntry;
		readonly ObdenoLabeledEntry _cityEntry;
		readonly ObdenoLabeledPicker _statePicker;
		readonly ObdenoLabeledEntry _phoneEntry;

		public AddressView()
		{
			InitializeComponent();

			// Setting the context here runs OnPropertyChanged, which already subscribes this
			// view's Reset to the new view model.
			BindingContext = new AddressViewViewModel(null);

			// Controls declared in XAML are fetched by name so handlers can be attached to them.
			_addressNameEntry = this.FindByName<ObdenoLabeledEntry>(nameof(addressNameEntry));
			_firstNameEntry = this.FindByName<ObdenoLabeledEntry>(nameof(firstNameEntry));
			_lastNameEntry = this.FindByName<ObdenoLabeledEntry>(nameof(lastNameEntry));
			_streetAddressEntry = this.FindByName<ObdenoLabeledEntry>(nameof(streetAddressEntry));
			_zipCodeEntry = this.FindByName<ObdenoLabeledEntry>(nameof(zipCodeEntry));
			_cityEntry = this.FindByName<ObdenoLabeledEntry>(nameof(cityEntry));
			_statePicker = this.FindByName<ObdenoLabeledPicker>(nameof(statePicker));
			_phoneEntry = this.FindByName<ObdenoLabeledEntry>(nameof(phoneEntry));

			_addressNameEntry.TextChanged += OnTextChanged;
			_firstNameEntry.TextChanged += OnTextChanged;
			_lastNameEntry.TextChanged += OnTextChanged;
			_streetAddressEntry.TextChanged += OnTextChanged;
			_zipCodeEntry.TextChanged += OnZipChanged;
			_cityEntry.TextChanged += OnTextChanged;
			_statePicker.SelectedIndexChanged += OnSelectedStateIndexChanged;
			_phoneEntry.TextChanged += OnTextChanged;
		}

		public void SetFocus()
		{
			_addressNameEntry.SetFocus();
		}

		public void Reset(object sender, EventArgs args)
		{
			_addressNameEntry.Reset();
			_firstNameEntry.Reset();
			_lastNameEntry.Reset();
			_streetAddressEntry.Reset();
			_zipCodeEntry.Reset();
			_cityEntry.Reset();
			_phoneEntry.Reset();
		}

		void OnTextChanged(object sender, TextChangedEventArgs args)
		{
			ViewModel?.CheckIsValidAddress();
		}

		void OnZipChanged(object sender, TextChangedEventArgs args)
		{
			// The lookup runs before validation, so the check can see any state the lookup sets.
			ViewModel?.LookupState();
			OnTextChanged(sender, args);
		}

		void OnSelectedStateIndexChanged(object sender, EventArgs args)
		{
			ViewModel?.CheckIsValidAddress();
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// A context of another type makes ViewModel null, so no subscription is made.
			if (propertyName == BindingContextProperty.PropertyName && ViewModel != null)
			{
				ViewModel.Reset += Reset;
			}
		}

		/// <summary>
		/// This is null whenever the context is not an AddressViewViewModel, which is why the
		/// handlers use null-conditional calls.
		/// </summary>
		AddressViewViewModel ViewModel => BindingContext as AddressViewViewModel;
	}
}
