using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Size chart web page ("size_chart" link) in a modal (NavigationService.ShowSizeChartPage).
    /// </summary>
    public class SizeChartPage : BaseContentPage<SizeChartPageViewModel>
    {
        public SizeChartPage()
        {
            ViewModel = new SizeChartPageViewModel();
            this.FindByName<NavigationBar>("navigationBar").Title = ViewModel.Localized["SizeChart"];
        }
    }
}
