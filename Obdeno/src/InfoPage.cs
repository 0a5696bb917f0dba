/*
 * Builds the page in code: a navigation bar with the view model's title above a scrolling list
 * with one button per item in the view model's Items.
 */
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// A titled list of web links (InfoPageViewModel); tapping one opens it in the browser.
    /// </summary>
    public class InfoPage : BaseContentPage<InfoPageViewModel>
    {
        public InfoPage(InfoPageViewModel viewModel)
        {
            ViewModel = viewModel;
            _navigationBar = new NavigationBar { Title = viewModel.Title };

            var links = new StackLayout();
            // Each item's button binds to that item, so Title and ActionCommand are read from the
            // item.
            BindableLayout.SetItemTemplate(links, new DataTemplate(CreateLinkView));
            links.SetBinding(BindableLayout.ItemsSourceProperty, nameof(InfoPageViewModel.Items));

            // With AbsoluteLayoutFlags.All the bounds 0,0,1,1 are proportions, so the stack fills
            // the layout.
            Children.Add(new StackLayout
            {
                Spacing = 0,
                Children = { _navigationBar, new ScrollView { Content = links, VerticalOptions = LayoutOptions.FillAndExpand } }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        private static View CreateLinkView()
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(LinkItemViewModel.Title));
            button.SetBinding(Button.CommandProperty, nameof(LinkItemViewModel.ActionCommand));
            return button;
        }
    }
}
