// Part of the Android stand-in: the lifecycle states of Android.App.Activity.
namespace Android.App
{
    /// <summary>
    /// The last lifecycle callback the activity received.
    /// </summary>
    internal enum ActivityState
    {
        None,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped
    }
}
