/*
 * Links focusable elements into a chain through the attached NextVisualElement property and moves
 * an IsEditing flag along that chain. GetNextVisualElement skips hidden elements by following each
 * one's own link, and FocusNextVisualElement uses it to hand the flag on.
 */
using Xamarin.Forms;

namespace Obdeno
{
    public abstract class VisualElementExtensions : ContentPage
    {
        public static readonly BindableProperty NextVisualElementProperty =
            BindableProperty.CreateAttached("NextVisualElement", typeof(VisualElement), typeof(VisualElementExtensions),
                null);

        /// <summary>
        /// Returns the first visible element after this one in the chain, or null; for example, a
        /// chain from A to a hidden B and then to C yields C.
        /// </summary>
        public static VisualElement GetNextVisualElement(BindableObject bindable)
        {
            var nextElement = (VisualElement)bindable.GetValue(NextVisualElementProperty);

            while (nextElement != null && !nextElement.IsVisible)
            {
                nextElement = (VisualElement)nextElement.GetValue(NextVisualElementProperty);
            }

            return nextElement;
        }

        public static void SetNextVisualElement(BindableObject bindable, VisualElement visualElement)
        {
            bindable.SetValue(NextVisualElementProperty, visualElement);
        }

        /// <summary>
        /// Binds two-way by default, so a binding on this property carries changes back to its
        /// source.
        /// </summary>
        public static readonly BindableProperty IsEditingProperty =
            BindableProperty.CreateAttached("IsEditing", typeof(bool), typeof(VisualElementExtensions),
                false, BindingMode.TwoWay);

        public static bool GetIsEditing(BindableObject bindable)
        {
            return (bool)bindable.GetValue(IsEditingProperty);
        }

        public static void SetIsEditing(BindableObject bindable, bool isEditing)
        {
            bindable.SetValue(IsEditingProperty, isEditing);
        }

        /// <summary>
        /// Clears the flag here, sets it on the next element and returns true. With no visible next
        /// element, nothing changes and it returns false.
        /// </summary>
        public static bool FocusNextVisualElement(BindableObject bindable)
        {
            var nextVisualElement = GetNextVisualElement(bindable);

            if (nextVisualElement != null)
            {
                SetIsEditing(bindable, false);
                SetIsEditing(nextVisualElement, true);
                return true;
            }

            return false;
        }
    }
}
