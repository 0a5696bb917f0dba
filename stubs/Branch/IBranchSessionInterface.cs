// Stand-in for the Branch Xamarin SDK: the session callback.
using System.Collections.Generic;

namespace BranchXamarinSDK
{
    /// <summary>
    /// Told the link data of a started session, or why it could not start.
    /// </summary>
    public interface IBranchSessionInterface
    {
        void InitSessionComplete(Dictionary<string, object> data);

        void SessionRequestError(BranchError error);
    }
}
