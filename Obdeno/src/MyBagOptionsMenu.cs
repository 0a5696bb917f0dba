using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Options of one bag line (MyBagOptionsMenu.xaml): move to wishlist and remove. DialogService
    /// makes the MyBagPageViewModel its binding context; MyBagOptionsViewModel only runs the
    /// dialog. Its top-right corner sits at the given screen point.
    /// </summary>
    public class MyBagOptionsMenu : DialogPage<MyBagOptionsViewModel>
    {
        public MyBagOptionsMenu(double topRightX, double topRightY)
        {
            ViewModel = new MyBagOptionsViewModel();

            var width = VisualDesign.ScaleWidth(400);
            var height = VisualDesign.ScaleHeight(320);
            SetLayoutBounds(this, new Rectangle(topRightX - width, topRightY, width, height));
        }
    }
}
