/*
 * Bag item view with two bindable command properties, each typed to take the item's view model, so
 * a parent can bind handlers for the options tap and for removal; the XAML part supplies the
 * layout.
 */
using Xamarin.Forms;

namespace Obdeno
{

    public partial class MyBagItemView : StackLayout
    {
        /// <summary>
        /// Both properties default to null and bind two-way, so a bound source can supply the
        /// command and also receive a value set on the view.
        /// </summary>
        public static readonly BindableProperty OptionsTappedCommandProperty = BindableProperty.Create(nameof(OptionsTappedCommand), typeof(Command<MyBagItemViewModel>), typeof(MyBagItemView), null, BindingMode.TwoWay);

        public static readonly BindableProperty RemoveCommandProperty = BindableProperty.Create(nameof(RemoveCommand), typeof(Command<MyBagItemViewModel>), typeof(MyBagItemView), null, BindingMode.TwoWay);

        public Command<MyBagItemViewModel> OptionsTappedCommand
        {
            get => (Command<MyBagItemViewModel>)GetValue(OptionsTappedCommandProperty);
            set => SetValue(OptionsTappedCommandProperty, value);
        }

        public Command<MyBagItemViewModel> RemoveCommand
        {
            get => (Command<MyBagItemViewModel>)GetValue(RemoveCommandProperty);
            set => SetValue(RemoveCommandProperty, value);
        }

        /// <summary>
        /// The generated InitializeComponent builds the XAML tree and must run before any named
        /// child is used.
        /// </summary>
        public MyBagItemView()
        {
            InitializeComponent();
        }
    }
}
