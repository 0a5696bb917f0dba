/*
 * Message-only exception; passing null as the inner exception leaves InnerException unset.
 */
using System;

namespace Obdeno
{
    public class GiftCardException : Exception
    {
        public GiftCardException(string message) : base(message, null) { }
    }
}
