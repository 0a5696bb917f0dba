using System.Collections.Generic;

namespace Obdeno.Droid
{
    /// <summary>
    /// The Android link service: link data from a Branch session is handled by the shared
    /// BranchLinkService.
    /// </summary>
    public class DroidBranchLinkService : BranchLinkService, ILinkService
    {
        public override async void HandleLink(Dictionary<string, object> data)
        {
            await HandleLinkInternal(ConvertLinkData(data));
        }
    }
}
