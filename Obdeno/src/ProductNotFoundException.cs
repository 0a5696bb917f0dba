/*
 * Message-only exception with no extra state and no inner-exception constructor.
 */
using System;

namespace Obdeno
{
    public class ProductNotFoundException : Exception
    {
        public ProductNotFoundException(string message) : base(message) { }
    }
}
