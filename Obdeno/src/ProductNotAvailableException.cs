/*
 * Exception carrying a quantity, fixed by the constructor because its setter is private.
 */
using System;

namespace Obdeno
{
    public class ProductNotAvailableException : Exception
    {
        public ProductNotAvailableException(string message, int quantity) : base(message)
        {
            Quantity = quantity;
        }

        public int Quantity { get; private set; }
    }
}
