/*
 * Derives from WebException, so existing catch (WebException) handlers also catch it; it adds no
 * members.
 */
using System;
using System.Net;

namespace Obdeno
{
    public class NetworkUnreachableException : WebException
    {
        public NetworkUnreachableException(string message) : base(message) { }

        public NetworkUnreachableException(string message, Exception exception) : base(message, exception) { }
    }
}
