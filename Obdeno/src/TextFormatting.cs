using System;

namespace Obdeno
{
    /// <summary>
    /// Text changes a converter applies; flags, so they combine.
    /// </summary>
    [Flags]
    public enum TextFormatting
    {
        None = 0,
        UpperCase = 1,
        Trim = 2
    }
}
