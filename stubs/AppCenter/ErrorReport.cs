// Stand-in for the Microsoft App Center SDK: a crash report handed to GetErrorAttachments.
namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// A crash report; the app reads nothing from it.
    /// </summary>
    public class ErrorReport
    {
    }
}
