/*
 * Image sources for a control's enabled, pressed, checked and disabled states.
 */
using Xamarin.Forms;
namespace Obdeno
{
    public interface IStateImages
    {
        ImageSource EnabledImageSource { get; }
        ImageSource PressedImageSource { get; }
        ImageSource CheckedImageSource { get; }
        ImageSource DisabledImageSource { get; }
    }
}
