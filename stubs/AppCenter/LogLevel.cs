// Stand-in for the Microsoft App Center SDK: the SDK's log level.
namespace Microsoft.AppCenter
{
    /// <summary>
    /// How much the SDK itself logs.
    /// </summary>
    public enum LogLevel
    {
        Error
    }
}
