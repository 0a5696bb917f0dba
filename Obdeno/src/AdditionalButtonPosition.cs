/*
 * The three positions where an additional button can be placed.
 */
namespace Obdeno
{
    public enum AdditionalButtonPosition
    {
        Left,
        CenterRight,
        Right
    }
}
