using System;

namespace Obdeno
{
    /// <summary>
    /// Event data of the user manager's LoggedIn and LoggedOut events; no member is read.
    /// </summary>
    public class AuthEventArgs : EventArgs
    {
    }
}
