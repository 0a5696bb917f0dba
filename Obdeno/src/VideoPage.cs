using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Product video in a modal (NavigationService.ShowVideoPage), played from its URL under a
    /// navigation bar showing the title.
    /// </summary>
    public class VideoPage : BaseContentPage<VideoPageViewModel>
    {
        public VideoPage(string url, string title)
        {
            ViewModel = new VideoPageViewModel(url);
            this.FindByName<NavigationBar>("navigationBar").Title = title;
        }
    }
}
