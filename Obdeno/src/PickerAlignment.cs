namespace Obdeno
{
    /// <summary>
    /// Which side of a picker row its label sits on; the value goes to the other side.
    /// </summary>
    public enum PickerAlignment
    {
        Start,
        End
    }
}
