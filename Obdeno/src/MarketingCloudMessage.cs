namespace Obdeno
{
    /// <summary>
    /// The pushed message behind an inbox entry, handed to the notification landing page.
    /// </summary>
    public class MarketingCloudMessage
    {
    }
}
