using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Images of a control for each state, made from image file names; a state given no name has
    /// no image.
    /// </summary>
    public class StateImages : IStateImages
    {
        public StateImages(string enabled, string pressed = null, string @checked = null, string disabled = null)
        {
            EnabledImageSource = FromFile(enabled);
            PressedImageSource = FromFile(pressed);
            CheckedImageSource = FromFile(@checked);
            DisabledImageSource = FromFile(disabled);
        }

        public ImageSource EnabledImageSource { get; }
        public ImageSource PressedImageSource { get; }
        public ImageSource CheckedImageSource { get; }
        public ImageSource DisabledImageSource { get; }

        static ImageSource FromFile(string file) => file == null ? null : ImageSource.FromFile(file);
    }
}
