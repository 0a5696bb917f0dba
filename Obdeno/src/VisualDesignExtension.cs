/*
 * Turns a design-size number in XAML into a screen-scaled value. Every setter stores its value in
 * the backing field for the getter and swaps _provideValue for a closure that calls the matching
 * VisualDesign method with that value. ProvideValue runs whichever closure was set last. Scaling
 * therefore happens at ProvideValue time, and the fields play no part in the result.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    /// <summary>
    /// XAML access to VisualDesign scaling: {ext:VisualDesign ScaleHeight=98} gives the design
    /// size 98 scaled to the screen. The property set last decides the value; ScalePadding takes
    /// a thickness ("30", "18,12" or "36,0,42,0") and gives a Thickness, ScaleFontKerning a float,
    /// the others a double.
    /// </summary>
    public class VisualDesignExtension : IMarkupExtension
    {
        private double _scaleHeight;
        private double _scaleWidth;
        private double _scaleFontSize;
        private double _scaleFontKerning;
        private string _scalePadding;
        private double _scaleHorizontalSpacing;
        private double _scaleVerticalSpacing;
        /// <summary>
        /// Until a property is set, ProvideValue returns null.
        /// </summary>
        private Func<object> _provideValue = () => null;

        public double ScaleHeight
        {
            get => _scaleHeight;
            set
            {
                _scaleHeight = value;
                // The closure captures value itself; setting ScaleHeight=98 and then ScaleWidth=50
                // discards this closure, so the result is the scaled width.
                _provideValue = () => VisualDesign.ScaleHeight(value);
            }
        }

        public double ScaleWidth
        {
            get => _scaleWidth;
            set
            {
                _scaleWidth = value;
                _provideValue = () => VisualDesign.ScaleWidth(value);
            }
        }

        public double ScaleFontSize
        {
            get => _scaleFontSize;
            set
            {
                _scaleFontSize = value;
                _provideValue = () => VisualDesign.ScaleFontSize(value);
            }
        }

        public double ScaleFontKerning
        {
            get => _scaleFontKerning;
            set
            {
                _scaleFontKerning = value;
                // The double is narrowed to float, the type ScaleFontKerning takes here.
                _provideValue = () => VisualDesign.ScaleFontKerning((float)value);
            }
        }

        public string ScalePadding
        {
            get => _scalePadding;
            set
            {
                _scalePadding = value;
                // ThicknessTypeConverter parses the string only when ProvideValue runs. "18,12"
                // becomes Thickness(18,12,18,12) before scaling, and a malformed string fails
                // there, not in this setter.
                _provideValue = () => VisualDesign.ScalePadding((Thickness)new ThicknessTypeConverter().ConvertFromInvariantString(value));
            }
        }

        public double ScaleHorizontalSpacing
        {
            get => _scaleHorizontalSpacing;
            set
            {
                _scaleHorizontalSpacing = value;
                _provideValue = () => VisualDesign.ScaleHorizontalSpacing(value);
            }
        }

        public double ScaleVerticalSpacing
        {
            get => _scaleVerticalSpacing;
            set
            {
                _scaleVerticalSpacing = value;
                _provideValue = () => VisualDesign.ScaleVerticalSpacing(value);
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider) => _provideValue();
    }
}
