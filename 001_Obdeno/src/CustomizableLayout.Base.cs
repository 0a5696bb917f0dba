using System;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Two-column grid of equally sized items, ItemHeight tall, with the given spacings between
    /// them; CustomizableLayout&lt;T&gt; fills it from its Source with Template.
    /// </summary>
    public abstract class CustomizableLayout : Layout<View>
    {
        public static readonly BindableProperty TemplateProperty =
            BindableProperty.Create(nameof(Template), typeof(DataTemplate), typeof(CustomizableLayout));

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
            var itemWidth = (width - HorizontalSpacing) / 2;
            for (var i = 0; i < Children.Count; i++)
            {
                var column = i % 2 * (itemWidth + HorizontalSpacing);
                var row = i / 2 * (ItemHeight + VerticalSpacing);
                LayoutChildIntoBoundingRegion(Children[i], new Rectangle(x + column, y + row, itemWidth, ItemHeight));
            }
        }
    }
}
