// Stand-in for Android.OS.Bundle: the saved instance state handed to OnCreate (always empty here).
namespace Android.OS
{
    /// <summary>
    /// Empty; the host always starts the activity fresh and passes null.
    /// </summary>
    public class Bundle
    {
    }
}
