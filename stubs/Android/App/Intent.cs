// Stand-in for Android.Content.Intent: the intent that started or reopened the activity.
namespace Android.Content
{
    /// <summary>
    /// Carries the link the app was opened with (the host's --link, or `resume URL`), or none.
    /// </summary>
    public class Intent
    {
        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();
    }
}
