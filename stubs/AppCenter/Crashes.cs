// Stand-in for the Microsoft App Center SDK: Crashes, writing each error report to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Reports are written as "[AppCenter] error: ..." lines naming their attachments; unhandled
    /// exceptions as "[AppCenter] crash: ..." with the attachments GetErrorAttachments gives.
    /// </summary>
    public class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Report("error", exception, properties, attachments);
        }

        internal static void Report(string kind, Exception exception, IDictionary<string, string> properties, IEnumerable<ErrorAttachmentLog> attachments)
        {
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            var files = attachments == null ? "" : " attachments: " + string.Join(", ", attachments.Select(a => $"{a.FileName} ({a.Text?.Length ?? 0} chars)"));
            Console.Error.WriteLine($"[AppCenter] {kind}: {exception?.GetType().Name}: {exception?.Message}{props}{files}");
        }
    }
}
