using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Filter and sort choices of a product grid (ShopCategoryPageViewModel.OpenRefine): a picker
    /// per refinement, preset to its SelectedIndex. Apply completes RefineTask with a (Key, option)
    /// pair per chosen refinement and leaves the page for the caller to pop; leaving the page
    /// completes it with the selection it was opened with, since the caller takes the result as
    /// the new full selection.
    /// </summary>
    public class RefinePage : XamlContentPage
    {
        private readonly TaskCompletionSource<IEnumerable<(string, RefinementOption)>> _refineSource = new TaskCompletionSource<IEnumerable<(string, RefinementOption)>>();
        private readonly List<Refinement> _refinements;
        private readonly List<Picker> _pickers = new List<Picker>();

        public RefinePage(IEnumerable<Refinement> refinements)
        {
            _refinements = refinements.ToList();

            var refinementList = this.FindByName<StackLayout>("refinementList");
            foreach (var refinement in _refinements)
            {
                var picker = new Picker { Title = refinement.Title, ItemsSource = refinement.Options.Select(o => o.Text).ToList() };
                picker.SelectedIndex = refinement.SelectedIndex;
                _pickers.Add(picker);
                refinementList.Children.Add(new Label { Text = refinement.Title, FontAttributes = FontAttributes.Bold });
                refinementList.Children.Add(picker);
            }

            var clearButton = this.FindByName<Button>("clearButton");
            clearButton.Text = LocalizationService.GetText("Clear");
            clearButton.Command = new Command(() => _pickers.ForEach(p => p.SelectedIndex = -1));

            var applyButton = this.FindByName<Button>("applyButton");
            applyButton.Text = LocalizationService.GetText("Apply");
            applyButton.Command = new Command(() => _refineSource.TrySetResult(GetSelection(_pickers.Select(p => p.SelectedIndex).ToList())));
        }

        public Task<IEnumerable<(string, RefinementOption)>> RefineTask => _refineSource.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            _refineSource.TrySetResult(GetSelection(_refinements.Select(r => r.SelectedIndex).ToList()));
        }

        private IEnumerable<(string, RefinementOption)> GetSelection(IList<int> selectedIndexes)
        {
            return _refinements
                .Select((refinement, i) => (refinement, index: selectedIndexes[i]))
                .Where(x => x.index >= 0)
                .Select(x => (x.refinement.Key, x.refinement.Options[x.index]))
                .ToList();
        }
    }
}
