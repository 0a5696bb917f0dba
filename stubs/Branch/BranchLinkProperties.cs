// Stand-in for the Branch Xamarin SDK: the properties of a link to be made.
using System.Collections.Generic;

namespace BranchXamarinSDK
{
    /// <summary>
    /// Control parameters become the link's data; feature and channel are analytics tags.
    /// </summary>
    public class BranchLinkProperties
    {
        public Dictionary<string, string> controlParams = new Dictionary<string, string>();
        public string feature;
        public string channel;
    }
}
