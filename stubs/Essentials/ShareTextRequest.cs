// Stand-in for Xamarin.Essentials: what to share.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A text and link to share, with a title for the share sheet.
    /// </summary>
    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }
}
