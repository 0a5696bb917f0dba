/*
 * A bag options dialog view model that turns off its dismiss animation.
 */
namespace Obdeno
{
    public class MyBagOptionsViewModel : DialogPageViewModel
    {
        public MyBagOptionsViewModel()
        {
            IsDismissedAnimated = false;
        }

        public bool CanAddToWishlist { get; private set; }
    }
}
