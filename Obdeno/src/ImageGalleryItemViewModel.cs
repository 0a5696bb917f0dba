using System.Windows.Input;

namespace Obdeno
{
    /// <summary>
    /// One image of an image gallery. OpenFullScreenCommand is executed with ImageUrl when the
    /// image is tapped.
    /// </summary>
    public class ImageGalleryItemViewModel : ViewModelBase
    {
        private string _imageUrl;

        public string ImageUrl
        {
            get => _imageUrl;
            set => SetProperty(ref _imageUrl, value);
        }

        public ICommand OpenFullScreenCommand { get; set; }
    }
}
