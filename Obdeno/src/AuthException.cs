/*
 * Plain exception carrying a message and an optional cause; it adds no state of its own.
 */
using System;

namespace Obdeno
{
    public class AuthException : Exception
    {
        public AuthException(string message) : base(message) { }

        public AuthException(string message, Exception innerException) : base(message, innerException) { }
    }
}
