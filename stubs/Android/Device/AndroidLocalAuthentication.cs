// Stand-in for the Android head's biometric login service (fingerprint or face unlock).
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// The device has no biometrics, so it can never authenticate.
    /// </summary>
    public class AndroidLocalAuthentication : ILocalAuthentication
    {
        public bool CanUseLocalAuthentication => false;

        public bool IsTouchID => false;

        public bool Authenticate()
        {
            return false;
        }

        public void Invalidate()
        {
        }
    }
}
