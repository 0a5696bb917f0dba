// Stand-in for the Branch Xamarin SDK: the link-creation callback.
namespace BranchXamarinSDK
{
    /// <summary>
    /// Told the made link, or why it could not be made.
    /// </summary>
    public interface IBranchUrlInterface
    {
        void ReceivedUrl(string uri);

        void UrlRequestError(BranchError error);
    }
}
