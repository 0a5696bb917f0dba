/*
 * Link handling: accepts a raw link or a parsed data dictionary, reports errors, generates share
 * links, and exposes link data, a first-run flag and a LinkProcessedTask callers can await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface ILinkService
    {
        void HandleLink(string link);
        void HandleLink(Dictionary<string, object> data);
		void HandleError();
		bool WasROLinkScanned(); 
        Task<string> GenerateLink(string linkUrl, string name, string description, string imageUrl);
        Dictionary<string, string> LinkData { get; }
        bool IsFirstRun { get; set; }
        Task<bool> LinkProcessedTask { get; }
    }
}
