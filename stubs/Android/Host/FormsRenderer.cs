// Part of the Android stand-in's renderer: does for the application's elements what Xamarin.Forms' Android renderers do to them.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Android
{
    /// <summary>
    /// Every element below the main page counts as rendered (IsPlatformEnabled, which measuring,
    /// layout and page dialogs wait for), including those added later; the main page is laid out
    /// at the screen's size in dp, and scroll views scroll when asked to.
    /// </summary>
    internal static class FormsRenderer
    {
        private static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        public static void Attach(Application application)
        {
            if (application == null) return;
            Render(application.MainPage);
            application.DescendantAdded += (s, e) => Render(e.Element);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                Render(application.MainPage);
                LayOut();
            };
            LayOut();
        }

        /// <summary>
        /// Gives the main page the screen's size and lays out every layout below it, so bounds
        /// (and AbsoluteLayout proportional bounds) are set as on a device.
        /// </summary>
        public static void LayOut()
        {
            var page = Application.Current?.MainPage;
            if (page == null) return;
            page.Layout(new Rectangle(0, 0, AndroidHost.WidthDp, AndroidHost.HeightDp));
            ForceLayout(page);
        }

        /// <summary>
        /// Scrolls to the position, kept within the content, and raises Scrolled.
        /// </summary>
        public static void ScrollTo(ScrollView scrollView, double x, double y)
        {
            var maxX = Math.Max(0, scrollView.ContentSize.Width - scrollView.Width);
            var maxY = Math.Max(0, scrollView.ContentSize.Height - scrollView.Height);
            ((IScrollViewController)scrollView).SetScrolledPosition(Math.Max(0, Math.Min(maxX, x)), Math.Max(0, Math.Min(maxY, y)));
        }

        private static void Render(Element element)
        {
            if (element == null) return;
            if (element is VisualElement visual && !(bool)IsPlatformEnabled.GetValue(visual))
            {
                IsPlatformEnabled.SetValue(visual, true);
                if (visual is ScrollView scrollView) ((IScrollViewController)scrollView).ScrollToRequested += OnScrollToRequested;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child);
        }

        /// <summary>
        /// ScrollToAsync completes when the renderer has scrolled.
        /// </summary>
        private static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            var controller = (IScrollViewController)scrollView;
            var point = e.Mode == ScrollToMode.Element
                ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                : new Point(e.ScrollX, e.ScrollY);
            ScrollTo(scrollView, point.X, point.Y);
            controller.SendScrollFinished();
        }

        private static void ForceLayout(Element element)
        {
            switch (element)
            {
                case Page page:
                    page.ForceLayout();
                    foreach (var child in ((IPageController)page).InternalChildren) ForceLayout(child);
                    break;
                case Layout layout:
                    if (!layout.IsVisible) return;
                    layout.ForceLayout();
                    foreach (var child in layout.Children) ForceLayout(child);
                    break;
            }
        }
    }
}
