// Part of the Android stand-in's host: a command's input that the control cannot take (not the app failing).
using System;

namespace Android
{
    /// <summary>
    /// Thrown before anything is changed, so the host reports it and carries on.
    /// </summary>
    internal sealed class InputRejectedException : Exception
    {
        public InputRejectedException(string message) : base(message)
        {
        }
    }
}
