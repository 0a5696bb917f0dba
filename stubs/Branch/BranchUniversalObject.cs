// Stand-in for the Branch Xamarin SDK: the content a link points at.
namespace BranchXamarinSDK
{
    /// <summary>
    /// The shared content's title, description and image, shown as the link's preview.
    /// </summary>
    public class BranchUniversalObject
    {
        public string title;
        public string contentDescription;
        public string imageUrl;
    }
}
