// Stand-in for the Branch Xamarin SDK: an error handed to the callbacks.
namespace BranchXamarinSDK
{
    /// <summary>
    /// Why a session or link request failed.
    /// </summary>
    public class BranchError
    {
        public string ErrorMessage { get; set; }
    }
}
