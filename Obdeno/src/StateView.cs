/*
 * A Xamarin.Forms content view that tracks pressed, checked and enabled states, paints its own
 * background from a per-state color set, and pushes those states down into nested views that
 * implement IStateView. Checking a view unchecks every other live view registered under the same
 * CheckGroup, through a static list of weak references keyed by group name. RaiseTapped runs
 * Command or DoubleTapCommand and then raises Tapped. StateValues and StateColors hold one value
 * per state, and their shorter constructors fill in the missing states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class StateView : ContentView, IStateView
    {
        /// <summary>
        /// The default is the shared StateColors.Empty instance. While the value is that instance
        /// or null, SetSelfState leaves BackgroundColor untouched.
        /// </summary>
        public static readonly BindableProperty BackgroundColorsProperty =
            BindableProperty.Create(
                nameof(BackgroundColors),
                typeof(StateColors),
                typeof(StateView),
                StateColors.Empty);

        /// <summary>
        /// A change runs OnIsCheckedPropertyChanged, which recolors the view, copies the value to
        /// child state views and enforces group exclusivity.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(
                nameof(IsChecked),
                typeof(bool),
                typeof(StateView),
                false,
                propertyChanged: OnIsCheckedPropertyChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                nameof(Command),
                typeof(ICommand),
                typeof(StateView));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                nameof(CommandParameter),
                typeof(object),
                typeof(StateView));

        public static readonly BindableProperty AutoCheckProperty =
            BindableProperty.Create(
                nameof(AutoCheck),
                typeof(bool),
                typeof(StateView),
                false);

        public static readonly BindableProperty IsPressedProperty =
            BindableProperty.Create(
                nameof(IsPressed),
                typeof(bool),
                typeof(StateView),
                false);

        /// <summary>
        /// A change moves this view's entry in GroupedViews from the old group name to the new one.
        /// </summary>
        public static readonly BindableProperty CheckGroupProperty =
            BindableProperty.Create(
                nameof(CheckGroup),
                typeof(string),
                typeof(StateView),
                defaultValue: null,
                propertyChanged: OnCheckGroupPropertyChanged);

        public static readonly BindableProperty DelayPressedOnTappedProperty =
            BindableProperty.Create(
                nameof(DelayPressedOnTapped),
                typeof(bool),
                typeof(StateView),
                false);

        public static readonly BindableProperty HasDoubleTapProperty =
            BindableProperty.Create(
                nameof(HasDoubleTap),
                typeof(bool),
                typeof(StateView),
                false);

        public static readonly BindableProperty DoubleTapCommandProperty =
            BindableProperty.Create(
                nameof(DoubleTapCommand),
                typeof(ICommand),
                typeof(StateView));

        /// <summary>
        /// Shared by every instance. An entry is removed when that view's CheckGroup changes or
        /// the view has been collected; the weak reference does not keep a view alive.
        /// </summary>
        private static readonly List<KeyValuePair<string, WeakReference>> GroupedViews = new List<KeyValuePair<string, WeakReference>>();

        /// <summary>
        /// Raised by RaiseTapped after any command has run, and also when no command is set.
        /// </summary>
        public event EventHandler Tapped;

        /// <summary>
        /// Raises Tapped directly, with no command and no CanExecute check.
        /// </summary>
        protected internal void OnTapped() =>
            Tapped?.Invoke(this, EventArgs.Empty);

        public StateColors BackgroundColors
        {
            get { return (StateColors)GetValue(BackgroundColorsProperty); }
            set { SetValue(BackgroundColorsProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool AutoCheck
        {
            get { return (bool)GetValue(AutoCheckProperty); }
            set { SetValue(AutoCheckProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public bool DelayPressedOnTapped
        {
            get { return (bool)GetValue(DelayPressedOnTappedProperty); }
            set { SetValue(DelayPressedOnTappedProperty, value); }
        }

        public string CheckGroup
        {
            get { return (string)GetValue(CheckGroupProperty); }
            set { SetValue(CheckGroupProperty, value); }
        }

        public bool HasDoubleTap
        {
            get { return (bool)GetValue(HasDoubleTapProperty); }
            set { SetValue(HasDoubleTapProperty, value); }
        }

        public ICommand DoubleTapCommand
        {
            get { return (ICommand)GetValue(DoubleTapCommandProperty); }
            set { SetValue(DoubleTapCommandProperty, value); }
        }

        private void SetChildrenChecked() =>
            SetChildrenChecked(Content, IsChecked);

        /// <summary>
        /// Recolors this view first and then walks Content. Each nested IStateView gets only the
        /// pressed flag and applies its own IsChecked.
        /// </summary>
        public virtual void SetState(bool pressed)
        {
            SetSelfState(pressed);
            SetChildrenStates(Content, pressed, IsChecked);
        }

        /// <summary>
        /// When IsEnabled changes, the current pressed state is re-applied so that the Disabled
        /// color is painted, or replaced by the Enabled, Checked or Pressed color.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (IsEnabledProperty.PropertyName == propertyName)
            {
                SetState(IsPressed);
            }
        }

        private void SetSelfState(bool pressed)
        {
            // When a Command exists but cannot execute, neither the colors nor IsPressed change,
            // so the view keeps its previous look.
            if (!CanExecute())
                return;

            if (IsEnabled)
            {
                if (BackgroundColors != null && BackgroundColors != StateColors.Empty)
                {
                    // Pressed wins over Checked. Checked and pressed gives Pressed, checked only
                    // gives Checked, and neither gives Enabled.
                    if (IsChecked)
                        BackgroundColor = pressed ? BackgroundColors.Pressed : BackgroundColors.Checked;
                    else
                        BackgroundColor = pressed ? BackgroundColors.Pressed : BackgroundColors.Enabled;
                }
            }
            else
            {
                if (BackgroundColors != null && BackgroundColors != StateColors.Empty)
                    BackgroundColor = BackgroundColors.Disabled;
            }

            // Stored even when no colors are painted, so a later IsEnabled or IsChecked change
            // re-applies this pressed value.
            IsPressed = pressed;
        }

        /// <summary>
        /// Order matters: recolor with the current pressed state, copy the checked value to
        /// children, then uncheck group peers. Each peer's handler receives false, so the
        /// unchecking does not cascade further.
        /// </summary>
        private static void OnIsCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stateView = (StateView)bindable;
            stateView.SetSelfState(stateView.IsPressed);
            stateView.SetChildrenChecked();

            // if the new value is checked, then uncheck all others in this group
            if (((bool)newValue) && !string.IsNullOrWhiteSpace(stateView.CheckGroup))
            {
                // Entries for collected views give a null Target, which the cast turns into null
                // and the last Where drops.
                foreach (var x in GroupedViews
                    .Where(x => x.Key == stateView.CheckGroup && x.Value.Target != stateView)
                    .Select(x => x.Value.Target as StateView)
                    .Where(x => x != null))
                {
                    x.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Example: changing CheckGroup from "A" to "B" removes ("A", this view) and every dead
        /// entry, then adds ("B", this view). A null or whitespace group only removes. In the
        /// RemoveAll predicate, &amp;&amp; binds tighter than ||, so dead entries are removed
        /// whatever their key.
        /// </summary>
        private static void OnCheckGroupPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var newString = (string)newValue;
            if (bindable is StateView stateView)
            {
                // remove it from the group, and the entries of collected views
                GroupedViews.RemoveAll(x => x.Key == (string)oldValue && x.Value.Target == stateView || !x.Value.IsAlive);
                // The Any check keeps a view from being registered twice under the same group
                // name.
                if (!string.IsNullOrWhiteSpace(newString) &&
                    !GroupedViews.Any(x => x.Key == newString && x.Value.Target == stateView))
                {
                    GroupedViews.Add(new KeyValuePair<string, WeakReference>(newString, new WeakReference(stateView)));
                }
            }
        }

        /// <summary>
        /// Recursion stops at the first IStateView on each branch, and that view handles its own
        /// children when its IsChecked changes. Layout children are visited in order, a ContentView
        /// is unwrapped to its Content, and any other view is ignored. A StateView is also a
        /// ContentView, but it matches the IStateView test first.
        /// </summary>
        private static void SetChildrenChecked(View view, bool isChecked)
        {
            if (view == null)
            {
                return;
            }

            if (view is IStateView stateView)
            {
                stateView.IsChecked = isChecked;
            }
            else if (view is Layout<View> layout)
            {
                foreach (var child in layout.Children)
                {
                    SetChildrenChecked(child, isChecked);
                }
            }
            else if (view is ContentView visualElement)
            {
                SetChildrenChecked(visualElement.Content, isChecked);
            }
        }

        /// <summary>
        /// Same walk as SetChildrenChecked, except that a found IStateView receives
        /// SetState(pressed). The isChecked argument is only passed down the recursion.
        /// </summary>
        private static void SetChildrenStates(View view, bool pressed, bool isChecked)
        {
            if (view == null)
            {
                return;
            }

            if (view is IStateView stateView)
            {
                stateView.SetState(pressed);
            }
            else if (view is Layout<View> layout)
            {
                foreach (var child in layout.Children)
                {
                    SetChildrenStates(child, pressed, isChecked);
                }
            }
            else if (view is ContentView visualElement)
            {
                SetChildrenStates(visualElement.Content, pressed, isChecked);
            }
        }

        /// <summary>
        /// The CanExecute gate always checks Command with CommandParameter, even for a double tap.
        /// DoubleTapCommand receives the same CommandParameter.
        /// </summary>
        public void RaiseTapped(bool wasDoubleTapped)
        {
            if (!CanExecute())
                return;

            var cmd = wasDoubleTapped ? DoubleTapCommand : Command;
            var param = CommandParameter;

            // With no command for this kind of tap, nothing executes, but Tapped is still raised.
            if (cmd != null)
                cmd.Execute(param);

            OnTapped();
        }

        /// <summary>
        /// A null Command counts as executable, so a view without a command still reacts to state
        /// changes and taps.
        /// </summary>
        private bool CanExecute() =>
            Command == null || Command.CanExecute(CommandParameter);
    }

    /// <summary>
    /// Every constructor chains to the four-value constructor. Example: new StateValues&lt;T&gt;(a,
    /// b) gives Enabled a, Pressed b, Checked a and Disabled a, and a single value sets all four
    /// states.
    /// </summary>
    public class StateValues<T>
    {
        public StateValues(T all) : this(all, all)
        {
        }

        public StateValues(T enabled, T pressed) : this(enabled, pressed, enabled, enabled)
        {
        }

        public StateValues(T enabled, T pressed, T chexed) : this(enabled, pressed, chexed, enabled)
        {
        }

        public StateValues(T enabled, T pressed, T chexed, T disabled)
        {
            Enabled = enabled;
            Pressed = pressed;
            Checked = chexed;
            Disabled = disabled;
        }

        public T Enabled { get; set; }

        public T Pressed { get; set; }

        public T Checked { get; set; }

        public T Disabled { get; set; }
    }

    public class StateColors : StateValues<Color>
    {
        public StateColors(Color all) : base(all)
        {
        }

        public StateColors(Color enabled, Color pressed) : base(enabled, pressed)
        {
        }

        public StateColors(Color enabled, Color pressed, Color chexed) : base(enabled, pressed, chexed)
        {
        }

        public StateColors(Color enabled, Color pressed, Color chexed, Color disabled)
            : base(enabled, pressed, chexed, disabled)
        {
        }

        /// <summary>
        /// One shared instance. SetSelfState compares against it by reference, so a separate new
        /// StateColors(Color.Transparent) still paints. Its properties have setters, so changing
        /// them affects every view that still uses this default.
        /// </summary>
        public static readonly StateColors Empty = new StateColors(Color.Transparent);
    }
}
