/*
 * Page view model holding a video URL given at construction; assignments raise change notification
 * through SetProperty.
 */
namespace Obdeno
{
    public class VideoPageViewModel : PageViewModel
    {
        public VideoPageViewModel(string url)
        {
            VideoUrl = url;
        }

        public string _videoUrl;

        public string VideoUrl
        {
            get => _videoUrl;
            set => SetProperty(ref _videoUrl, value);
        }
    }
}
