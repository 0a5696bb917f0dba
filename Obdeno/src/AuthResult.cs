/*
 * Outcome of authentication; LOGIN is value zero, so a default AuthResult reads as LOGIN, not
 * NONE.
 */
namespace Obdeno
{
    public enum AuthResult
    {
        LOGIN,
        SIGNUP,
        NONE
    }
}
