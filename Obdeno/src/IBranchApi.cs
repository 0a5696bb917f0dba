/*
 * Fetches the property dictionary of a link, using a key passed with each call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IBranchApi
    {
        Task<Dictionary<string, object>> GetLinkProperties(string link, string key);
    }
}
