// Stand-in for Android.Net.Uri: the link an intent carries.
namespace Android.Net
{
    /// <summary>
    /// Keeps the link text as given; ToString returns it unchanged.
    /// </summary>
    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
