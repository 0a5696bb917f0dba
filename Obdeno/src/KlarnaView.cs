/*
 * An empty View subclass with no properties, children or behaviour of its own.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public class KlarnaView : View
    {
        public KlarnaView()
        {
            
        }
    }
}
