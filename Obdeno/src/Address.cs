/*
 * Models a postal address with contact name and phone, and decides when two addresses count as the
 * same. Text fields match ignoring case, with null and empty treated alike. Phones match after
 * both pass through the same ReplaceWith chain. GetHashCode normalises its fields the way Equals
 * compares them, so addresses that are equal share a hash. IsValid checks that every field except
 * AptSuite is filled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    public class Address
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StreetAddress { get; set; }
        public string AptSuite { get; set; }
        public string City { get; set; }
        public string StateProvince { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// A missing part becomes empty but the space stays, so FirstName "Ann" with no LastName
        /// gives "Ann " with a trailing space.
        /// </summary>
        public string FullName => (FirstName ?? string.Empty) + " " + (LastName ?? string.Empty);
        /// <summary>
        /// With no AptSuite this ends in a trailing space after the street.
        /// </summary>
        public string Line1 => (StreetAddress ?? string.Empty) + " " + (AptSuite ?? string.Empty);
        /// <summary>
        /// With every part null this yields a comma followed by two spaces, because both separators
        /// are always added.
        /// </summary>
        public string Line2 => (City ?? string.Empty) + ", " + (StateProvince ?? string.Empty) + " " + (PostalCode ?? string.Empty);

        public override bool Equals(object obj)
        {
            // Compares culture-invariantly and ignores case. str1 is never null here because
            // CompareStrings only calls the comparator when str1 is non-empty, and a null str2
            // simply gives false.
            bool DefaultComparator(string str1, string str2) => str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase);

            // Only phone2 is checked for null because CompareStrings passes phone1 only when it is
            // non-empty. Both numbers go through the same four ReplaceWith calls and are then
            // compared ordinally and case-sensitively.
            bool PhoneNumbersAreSame(string phone1, string phone2)
            {
                if (phone2 == null)
                {
                    return false;
                }

                var formattedPhone1 = phone1.ReplaceWith("(", "", StringComparison.InvariantCulture).ReplaceWith(")", "", StringComparison.InvariantCulture).ReplaceWith("-", "", StringComparison.InvariantCulture).ReplaceWith(" ", "", StringComparison.InvariantCulture);
                var formattedPhone2 = phone2.ReplaceWith("(", "", StringComparison.InvariantCulture).ReplaceWith(")", "", StringComparison.InvariantCulture).ReplaceWith("-", "", StringComparison.InvariantCulture).ReplaceWith(" ", "", StringComparison.InvariantCulture);

                return formattedPhone1.Equals(formattedPhone2);
            }

            // True when str1 is non-empty and the comparator accepts str2, or when both are null
            // or empty. So null matches "", but an empty str1 against "Main St" fails without
            // calling the comparator.
            bool CompareStrings(string str1, string str2, Func<string, string, bool> comparator) => !string.IsNullOrEmpty(str1) && comparator(str1, str2) || string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2);
            // The pattern match makes a null or non-Address obj return false. The && chain stops
            // at the first field that differs.
            return obj is Address address &&
                CompareStrings(FirstName, address.FirstName, DefaultComparator) &&
                CompareStrings(LastName, address.LastName, DefaultComparator) &&
                CompareStrings(StreetAddress, address.StreetAddress, DefaultComparator) &&
                CompareStrings(AptSuite, address.AptSuite, DefaultComparator) &&
                CompareStrings(City, address.City, DefaultComparator) &&
                CompareStrings(StateProvince, address.StateProvince, DefaultComparator) &&
                CompareStrings(PostalCode, address.PostalCode, DefaultComparator) &&
                CompareStrings(Phone, address.Phone, PhoneNumbersAreSame);
        }

        /// <summary>
        /// Hashes the strings ignoring case, with null as empty and the phone without brackets,
        /// dashes and spaces, as Equals compares them. AptSuite is not hashed.
        /// </summary>
        public override int GetHashCode()
        {
            // Each step multiplies by a constant and adds the next field's hash; overflow wraps in
            // the default unchecked context rather than throwing.
            var hashCode = -1157846380;
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(FirstName ?? string.Empty);
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(LastName ?? string.Empty);
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(StreetAddress ?? string.Empty);
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(City ?? string.Empty);
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(StateProvince ?? string.Empty);
            hashCode = hashCode * -1521134295 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(PostalCode ?? string.Empty);
            // The phone uses the default ordinal comparer, matching the case-sensitive ordinal
            // compare in PhoneNumbersAreSame.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode((Phone ?? string.Empty).ReplaceWith("(", "", StringComparison.InvariantCulture).ReplaceWith(")", "", StringComparison.InvariantCulture).ReplaceWith("-", "", StringComparison.InvariantCulture).ReplaceWith(" ", "", StringComparison.InvariantCulture));
            return hashCode;
        }

        /// <summary>
        /// AptSuite is optional; each of the other seven fields must be non-null and non-empty,
        /// though a value of only spaces still passes.
        /// </summary>
        public bool IsValid()
        {
            return !String.IsNullOrEmpty(FirstName) &&
            !String.IsNullOrEmpty(LastName) &&
            !String.IsNullOrEmpty(StreetAddress) &&
            !String.IsNullOrEmpty(City) &&
            !String.IsNullOrEmpty(StateProvince) &&
            !String.IsNullOrEmpty(PostalCode) &&
            !String.IsNullOrEmpty(Phone);
        }
    }
}
