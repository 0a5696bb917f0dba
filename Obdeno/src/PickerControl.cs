/*
 * Holds a picker's selected value and its list of choices as bindable properties, plus a command
 * that writes its parameter into Value; because Value binds two-way by default, a choice made
 * through the command reaches the bound source.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace Obdeno
{
    public abstract class PickerControl<TValue> : PickerControl
    {
        // Methods

        private void ApplyValueChange(TValue selectedValue)
        {
            // Setting through the property goes via SetValue, so bindings and change notifications
            // fire.
            Value = selectedValue;
        }

        public override string ToString()
        {
            var value = Value;
            if (value == null)
                return null;

            // ToString can itself return null, hence the null-conditional; a value printing "auto"
            // yields "AUTO".
            return value.ToString()?.ToUpperInvariant();
        }


        // Fields

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(TValue), typeof(PickerControl<TValue>), default(TValue), BindingMode.TwoWay);

        /// <summary>
        /// One-way by default, so the choices flow from the source to the control only.
        /// </summary>
        public static readonly BindableProperty ValuesProperty =
            BindableProperty.Create(nameof(Values), typeof(ObservableCollection<TValue>), typeof(PickerControl<TValue>), null, BindingMode.OneWay);

        private Command<TValue> applyValueChangeCommand;


        // Properties

        public Command<TValue> ApplyValueChangeCommand
        {
            // Created on first access and cached, so every binding gets the same command instance.
            get { return applyValueChangeCommand ?? (applyValueChangeCommand = new Command<TValue>(ApplyValueChange)); }
        }

        public TValue Value
        {
            get { return (TValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ObservableCollection<TValue> Values
        {
            get { return (ObservableCollection<TValue>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }
    }
}
