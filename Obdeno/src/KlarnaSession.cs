/*
 * Holds the session id and client token of a payment session stored on a Bag.
 */
namespace Obdeno
{
    public class KlarnaSession
    {
        public string SessionId { get; set; }
        public string ClientToken { get; set; }
    }
}
