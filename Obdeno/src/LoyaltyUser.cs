namespace Obdeno
{
    /// <summary>
    /// The loyalty user carried by LoyaltyEventArgs; no member is read.
    /// </summary>
    public class LoyaltyUser
    {
    }
}
