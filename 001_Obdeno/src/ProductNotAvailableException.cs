using System;

namespace Obdeno
{
    /// <summary>
    /// Raised when a product cannot be supplied; Quantity holds the count given at construction.
    /// </summary>
    public class ProductNotAvailableException : Exception
    {
        public ProductNotAvailableException(string messgae, int quantity) : base(messgae)
        {
            Quantity = quantity;
        }

        public int Quantity { get; private set; }
    }
}
