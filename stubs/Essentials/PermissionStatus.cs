// Stand-in for Xamarin.Essentials: the answer to a permission check or request.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Whether a permission is granted.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }
}
