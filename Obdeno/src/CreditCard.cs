/*
 * Holds the card entry fields as plain strings, including the expiration date and security code.
 */
namespace Obdeno
{
    public class CreditCard
    {
        public string Number { get; set; }
        public string SecurityCode { get; set; }
        public string CardType { get; set; }
        public string ExpirationDate { get; set; }
    }
}
