namespace Obdeno
{
    /// <summary>
    /// A tapped shop banner, handed to analytics.
    /// </summary>
    public class BannerItem
    {
        public string Name { get; set; }
    }
}
