// Stand-in for the Microsoft App Center SDK: the callback giving a crash report's attachments.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Asked for the attachments of a crash report.
    /// </summary>
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);
}
