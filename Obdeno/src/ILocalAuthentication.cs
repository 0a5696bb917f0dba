/*
 * Device local authentication: availability, a synchronous Authenticate result, Invalidate, and
 * whether Touch ID is used.
 */
namespace Obdeno
{
    public interface ILocalAuthentication
    {
        bool CanUseLocalAuthentication { get; }
        bool Authenticate();
        void Invalidate();
        bool IsTouchID { get; }
    }
}
