/*
 * Exposes the size chart link read from static configuration under "size_chart", set once when the
 * model is built.
 */
using Autofac;
using Xamarin.Forms;

namespace Obdeno
{
    public class SizeChartPageViewModel : PageViewModel
    {
        protected override string ScreenName => "Size Chart";

        public string SizeChartUrl { get; private set; }

        public SizeChartPageViewModel()
        {
            SizeChartUrl = StaticConfigurationManager.GetLink("size_chart");
        }
    }
}
