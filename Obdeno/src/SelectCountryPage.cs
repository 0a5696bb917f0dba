using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Country picker (DoSelectRegionFlow): one button per configured region, titled with the
    /// name of its first country. SelectRegionTask completes with the region tapped; leaving the
    /// page without a choice keeps the current region.
    /// </summary>
    public class SelectCountryPage : XamlContentPage
    {
        private readonly TaskCompletionSource<Region> _selectRegionSource = new TaskCompletionSource<Region>();

        private RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public SelectCountryPage()
        {
            HasSwipeBack = false;
            this.FindByName<Label>("titleLabel").Text = LocalizationService.GetText("SelectYourCountry");

            var regionList = this.FindByName<StackLayout>("regionList");
            foreach (var region in RegionMgr.Regions)
            {
                regionList.Children.Add(new Button
                {
                    Text = region.Countries.First().Name,
                    Command = new Command(() => _selectRegionSource.TrySetResult(region))
                });
            }
        }

        public Task<Region> SelectRegionTask => _selectRegionSource.Task;

        protected internal override async Task OnPopped()
        {
            await base.OnPopped();
            // Posted: the pop that calls this still holds the navigation lock, and the flow
            // awaiting the task goes on at once and would have its next navigation dropped.
            Device.BeginInvokeOnMainThread(() => _selectRegionSource.TrySetResult(RegionMgr.CurrentRegion));
        }
    }
}
