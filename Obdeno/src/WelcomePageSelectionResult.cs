namespace Obdeno
{
    /// <summary>
    /// The choice on the welcome page: log in to an EXISTING account or go on as a NEW shopper.
    /// </summary>
    public enum WelcomePageSelectionResult
    {
        NEW,
        EXISTING
    }
}
