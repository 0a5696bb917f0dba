/*
 * Describes a card payment method as a set of CreditCardSpec entries. Each entry gives the number
 * lengths, number prefixes and security code length for one card type. NumberPrefix.ConformsTo
 * tests whether an entered number falls within one prefix rule.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    public class CreditCardPaymentMethod : PaymentMethod
    {
        public IEnumerable<CreditCardSpec> Cards { get; set; }
    }

    public struct NumberPrefix
    {
        public int Min;
        public int Max;

        /// <summary>
        /// ccNumber must not be null. Spaces are removed first, so a number of only spaces returns
        /// false.
        /// </summary>
        public bool ConformsTo(string ccNumber)
        {
            string number = ccNumber.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(number)) return false;

            string minStr = Min.ToString();
            string maxStr = Max.ToString();

            // A Max of zero means a single prefix, so Min 4 matches "4111 1111" through a plain
            // StartsWith.
            if (Max == 0) //only one entry
                return number.StartsWith(minStr);

            // With Min 51 and Max 55 the first two digits are compared: "5412..." parses to 54,
            // which is in range, so the result is true.
            int compareDigits = System.Math.Max(minStr.Length, maxStr.Length);
            if (number.Length < compareDigits) return false;

            // Leading characters that are not digits make TryParse fail, which returns false.
            return (int.TryParse(number.Substring(0, compareDigits), out int number2d)
                && number2d >= Min && number2d <= Max);
        }
    }

    public class CreditCardSpec
    {
        public string CardType { get; set; }
        public string Name { get; set; }
        public IEnumerable<int> NumberLengths { get; set; }
        public IEnumerable<NumberPrefix> NumberPrefixes { get; set; }
        public int SecurityCodeLength { get; set; }
    }

}
