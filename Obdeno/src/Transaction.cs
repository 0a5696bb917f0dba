/*
 * Holds one float total, marked for DataContract serialization.
 */
using System.Runtime.Serialization;

namespace Obdeno
{
    [DataContract()]
    public class Transaction
    {
        [DataMember]
        public float TransactionTotal { get; set; }
    }
}
