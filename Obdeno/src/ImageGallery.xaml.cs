/*
 * A Xamarin.Forms gallery control that pairs the carousel from its XAML with a row of circular
 * page indicators, both driven by bindable properties. Assigning a new ItemSource rebuilds the
 * indicators, and a change to SelectedIndex highlights the matching circle and then runs
 * ImageSwipedCommand with the new index. _selectedIndicator tracks the one highlighted circle
 * between these paths. OpenFullScreenCommand sends a tapped item to that item's own command and to
 * ImageTappedCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageGallery : StackLayout
    {
        /// <summary>
        /// The default collection is a single static instance. The change callback runs only when a
        /// different reference is assigned, as the constructor does.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(ObservableCollection<ImageGalleryItemViewModel>), typeof(ImageGallery), new ObservableCollection<ImageGalleryItemViewModel>(), BindingMode.OneWay, null, OnItemSourceChanged);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ImageGallery), 0, BindingMode.OneWay, null, OnSelectedIndexChanged);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(ImageGallery), Color.White);
        public static readonly BindableProperty DeselectedIndicatorColorProperty = BindableProperty.Create(nameof(DeselectedIndicatorColor), typeof(Color), typeof(ImageGallery), Color.Black);
        public static readonly BindableProperty ShowSingleSelectorProperty = BindableProperty.Create(nameof(ShowSingleSelector), typeof(bool), typeof(ImageGallery), true);
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(Size), typeof(ImageGallery), new Size(default, 654));
        public static readonly BindableProperty EnableCropProperty = BindableProperty.Create(nameof(EnableCrop), typeof(bool), typeof(ImageGallery), false);
        public static readonly BindableProperty ImageSwipedCommandProperty = BindableProperty.Create(nameof(ImageSwipedCommand), typeof(ICommand), typeof(ImageGallery));
        public static readonly BindableProperty ImageTappedCommandProperty = BindableProperty.Create(nameof(ImageTappedCommand), typeof(ICommand), typeof(ImageGallery));

        /// <summary>
        /// The circle currently painted SelectedIndicatorColor, or null when none is.
        /// ReloadIndicators resets it, because the old circles are removed there.
        /// </summary>
        CircleView _selectedIndicator;

        public ImageGallery()
        {
            InitializeComponent();

            // A fresh instance differs from the property's default, so OnItemSourceChanged fires
            // and builds the indicators. It also keeps each gallery from sharing the default
            // collection.
            ItemSource = new ObservableCollection<ImageGalleryItemViewModel>();
        }

        public ObservableCollection<ImageGalleryItemViewModel> ItemSource { get => (ObservableCollection<ImageGalleryItemViewModel>)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public Color DeselectedIndicatorColor { get => (Color)GetValue(DeselectedIndicatorColorProperty); set => SetValue(DeselectedIndicatorColorProperty, value); }
        public bool ShowSingleSelector { get => (bool)GetValue(ShowSingleSelectorProperty); set => SetValue(ShowSingleSelectorProperty, value); }
        public ImageGalleryItemViewModel CurrentItem { get => carousel.CurrentItem as ImageGalleryItemViewModel; }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        [TypeConverter(typeof(SizeTypeConverter))] public Size ImageSize { get => (Size)GetValue(ImageSizeProperty); set => SetValue(ImageSizeProperty, value); }
        public bool EnableCrop { get => (bool)GetValue(EnableCropProperty); set => SetValue(EnableCropProperty, value); }
        public ICommand ImageSwipedCommand { get => (ICommand)GetValue(ImageSwipedCommandProperty); set => SetValue(ImageSwipedCommandProperty, value); }
        public ICommand ImageTappedCommand { get => (ICommand)GetValue(ImageTappedCommandProperty); set => SetValue(ImageTappedCommandProperty, value); }
        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public ICommand OpenFullScreenCommand { get => new Command<ImageGalleryItemViewModel>(OpenFullScreen); }

        static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ImageGallery imageGallery)
            {
                imageGallery.HandleItemSourceChanged();
            }
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ImageGallery imageGallery)
            {
                var index = (int)newValue;

                // The bounds check means an index with no matching circle skips highlighting but
                // still reaches ImageSwipedCommand below. That happens when no indicators were
                // built for a single item.
                if (imageGallery.IndicatorList is not null && index >= 0 && index < imageGallery.IndicatorList.Children.Count)
                    imageGallery.SelectIndicator(imageGallery.IndicatorList.Children[index] as CircleView);

                // The command receives the new index as a boxed int.
                if (imageGallery.ImageSwipedCommand is ICommand command && command.CanExecute(newValue))
                    command.Execute(newValue);
            }
        }

        void HandleItemSourceChanged()
        {
            ReloadIndicators();
        }

        void OnIndicatorClicked(object sender, EventArgs e)
        {
            // Clicking the circle that is already highlighted does nothing.
            if (sender is null || sender == _selectedIndicator)
                return;

            // IndexOf gives -1 if the sender is not one of the circles. The bounds check in
            // OnSelectedIndexChanged then skips highlighting.
            SelectedIndex = IndicatorList.Children.IndexOf(sender as CircleView);
        }

        void OpenFullScreen(ImageGalleryItemViewModel viewModel)
        {
            // The item's own command gets the image URL, while ImageTappedCommand below gets the
            // item's position in ItemSource.
            if (viewModel.OpenFullScreenCommand is ICommand command && command.CanExecute(viewModel.ImageUrl))
                command.Execute(viewModel.ImageUrl);

            // IndexOf gives -1 when the view model is not in ItemSource.
            if (ImageTappedCommand is ICommand tapCommand && tapCommand.CanExecute(ItemSource.IndexOf(viewModel)))
                tapCommand.Execute(ItemSource.IndexOf(viewModel));
        }

        /// <summary>
        /// Only a replaced ItemSource reaches this method, through HandleItemSourceChanged. Adding
        /// to or removing from the current collection does not rebuild the circles here.
        /// </summary>
        void ReloadIndicators()
        {
            // _selectedIndicator is cleared along with the children. Without that, SelectIndicator
            // would skip a rebuilt circle that matched the stale reference, or recolor a removed
            // one.
            IndicatorList.Children.Clear();
            _selectedIndicator = null;

            // No circles are built when there is no collection, or when it holds exactly one item
            // and ShowSingleSelector is false.
            if (ItemSource is null || ((ItemSource.Count() is 1) && ShowSingleSelector == false))
                return;

            foreach (var item in ItemSource)
            {
                // Each item gets one circle, all starting in the deselected color. The diameter is
                // scaled through VisualDesign.ScaleHeight.
                var indicator = new CircleView
                {
                    Color = DeselectedIndicatorColor,
                    Diameter = VisualDesign.ScaleHeight(10),
                    BorderWidth = 0
                };
                IndicatorList.Children.Add(indicator);
            }

            CircleView selectedIndicator = null;

            int children = IndicatorList.Children.Count;

            if (children > 0)
            {
                // The clamp keeps the index inside the new list. For example, SelectedIndex 5 with
                // 3 circles selects index 2.
                int selectedIndex = Math.Min(SelectedIndex, children - 1);
                selectedIndicator = IndicatorList.Children[selectedIndex] as CircleView;
            }
            else
            {
                // This branch only runs with no children, so FirstOrDefault yields null and
                // nothing is highlighted.
                selectedIndicator = IndicatorList.Children.FirstOrDefault() as CircleView;
            }

            if (selectedIndicator is not null)
            {
                SelectIndicator(selectedIndicator);
            }
        }

        /// <summary>
        /// Repaints the previously highlighted circle in the deselected color and the new one in
        /// the selected color. A null or already-highlighted circle leaves everything unchanged.
        /// </summary>
        void SelectIndicator(CircleView indicator)
        {
            if (indicator is null || _selectedIndicator == indicator)
                return;

            if (_selectedIndicator is not null)
                _selectedIndicator.Color = DeselectedIndicatorColor;

            _selectedIndicator = indicator;

            if (_selectedIndicator is not null)
                _selectedIndicator.Color = SelectedIndicatorColor;
        }
    }
}
