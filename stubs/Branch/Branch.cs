// Stand-in for the Branch Xamarin SDK: session start from a link and share-link creation on the brand's domain.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BranchXamarinSDK
{
    /// <summary>
    /// Link data is carried in the link's query: a link made by GetShortURL, opened again through
    /// InitSession, hands back the parameters it was made with.
    /// </summary>
    public class Branch
    {
        private static readonly Branch Instance = new Branch();

        public static Branch GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// The brand's link domains, set by the platform head; links are made on the first one.
        /// </summary>
        public string[] Domains { get; set; }

        /// <summary>
        /// Answers at once: with the link's query parameters plus "~referring_link" and
        /// "+clicked_branch_link" = true, or with only "+clicked_branch_link" = false when there is
        /// no link; a link that is not an absolute URI is a session error.
        /// </summary>
        public void InitSession(IBranchSessionInterface callback, string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                callback.InitSessionComplete(new Dictionary<string, object> { ["+clicked_branch_link"] = false });
                return;
            }
            if (!Uri.TryCreate(link, UriKind.Absolute, out var uri))
            {
                callback.SessionRequestError(new BranchError { ErrorMessage = "Not a link: " + link });
                return;
            }
            var data = new Dictionary<string, object>();
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                data[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
            }
            data["~referring_link"] = link;
            data["+clicked_branch_link"] = true;
            callback.InitSessionComplete(data);
        }

        /// <summary>
        /// Builds https://{first domain}/?{control params, ~feature, ~channel, $og_title,
        /// $og_description, $og_image_url} and hands it to ReceivedUrl.
        /// </summary>
        public void GetShortURL(IBranchUrlInterface callback, BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
        {
            var domain = Domains?.FirstOrDefault();
            if (domain == null)
            {
                callback.UrlRequestError(new BranchError { ErrorMessage = "Branch has no link domain" });
                return;
            }
            var data = new List<KeyValuePair<string, string>>(linkProperties.controlParams)
            {
                new KeyValuePair<string, string>("~feature", linkProperties.feature),
                new KeyValuePair<string, string>("~channel", linkProperties.channel),
                new KeyValuePair<string, string>("$og_title", universalObject.title),
                new KeyValuePair<string, string>("$og_description", universalObject.contentDescription),
                new KeyValuePair<string, string>("$og_image_url", universalObject.imageUrl)
            };
            var query = string.Join("&", data.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            callback.ReceivedUrl($"https://{domain}/?{query}");
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
