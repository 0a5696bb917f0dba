namespace Obdeno
{
    /// <summary>
    /// Width of a tile in the flow layout: one column, or the whole row.
    /// </summary>
    public enum TileSpan
    {
        Single,
        Span
    }
}
