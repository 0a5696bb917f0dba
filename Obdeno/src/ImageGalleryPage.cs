using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Full-screen product images in a modal (NavigationService.PresentImageGalleryPage), opened
    /// at the image given by index.
    /// </summary>
    public class ImageGalleryPage : XamlContentPage
    {
        public ImageGalleryPage(IEnumerable<string> images, int index, bool enableCrop)
        {
            var gallery = this.FindByName<ImageGallery>("gallery");
            gallery.EnableCrop = enableCrop;
            gallery.ItemSource = new ObservableCollection<ImageGalleryItemViewModel>(images.Select(url => new ImageGalleryItemViewModel { ImageUrl = url }));
            gallery.SelectedIndex = index;
        }
    }
}
