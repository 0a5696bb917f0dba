using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Product details (ProductPageViewModel or a subclass): gallery, name, style code, price,
    /// colour and size pickers, add to bag or notify me, wishlist heart, share, size chart, video,
    /// outfit, description and details sections, reserve in store, Klarna messaging and related
    /// products. A section opened by its header is scrolled into view (ScrollToRequested).
    /// </summary>
    public class ProductPage : BaseContentPage<ProductPageViewModel>
    {
        private readonly ScrollView _scrollView;

        public ProductPage(ProductPageViewModel viewModel)
        {
            ViewModel = viewModel;
            _scrollView = this.FindByName<ScrollView>("scrollView");
            ViewModel.ScrollToRequested += OnScrollToRequested;

            var toggle = new Command<CollapsibleSection>(section => section.IsDetailVisible = !section.IsDetailVisible);
            SetUpSection("descriptionSection", "Description", toggle, (Command)ViewModel.SectionToggledCommand);
            SetUpSection("detailsSection", "Details", toggle, (Command)ViewModel.SectionToggledCommand);

            // The "wear it today" (reserve in store) section also remembers whether it was left
            // open, and opens by itself when IsBOPISPanelOpen turns true.
            var wearItToday = SetUpSection("wearItTodaySection", "WearItToday", new Command<CollapsibleSection>(section =>
            {
                section.IsDetailVisible = !section.IsDetailVisible;
                ViewModel.WearItTodaySectionToggledCommand.Execute(section);
            }), null);
            wearItToday.SetBinding(CollapsibleSection.IsOpenProperty, new Binding(nameof(ProductPageViewModel.IsBOPISPanelOpen), source: ViewModel));
        }

        private CollapsibleSection SetUpSection(string name, string titleKey, Command toggleCommand, Command expandedCommand)
        {
            // The section is its own binding context, so its title, commands and detail view's
            // binding context are given here.
            var section = this.FindByName<CollapsibleSection>(name);
            section.Name = ViewModel.Localized[titleKey];
            section.ToggleCommand = toggleCommand;
            section.ExpandedCommand = expandedCommand;
            section.DetailView.BindingContext = ViewModel;
            return section;
        }

        private void OnScrollToRequested(object sender, Element element)
        {
            _scrollView.ScrollToAsync(element, ScrollToPosition.Start, true);
        }
    }
}
