namespace Obdeno
{
    /// <summary>
    /// A permission state as the app stores it (as an int in Preferences, a missing key reading
    /// as NotDetermined); keep the numbers.
    /// </summary>
    public enum PermissionStatusPref
    {
        NotDetermined = 0,
        Allowed = 1,
        Denied = 2
    }
}
