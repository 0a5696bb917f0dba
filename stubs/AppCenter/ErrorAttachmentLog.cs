// Stand-in for the Microsoft App Center SDK: a text attachment of an error report.
namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// A named text file sent with an error report.
    /// </summary>
    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }

        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }
}
