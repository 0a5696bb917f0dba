/*
 * Exposes a Xamarin.Forms DataTemplate for rendering this context.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public interface ICustomTemplateContext
    {
        DataTemplate Template { get; }
    }
}
