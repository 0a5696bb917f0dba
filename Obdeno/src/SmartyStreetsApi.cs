/*
 * Checks a postal address against the SmartyStreets street-address service. It reports whether the
 * first candidate matched, along with its match code and whether it is a PO box. On any error it
 * logs and reports the address as valid.
 */
namespace Obdeno
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class SmartyStreetsApi : IAddressVerificationApi
    {
        public async Task<AddressVerificationResult> VerifyAddress(Address address)
        {
            try
            {
                var encodedStreet = WebUtility.UrlEncode(address.Line1);
                var encodedCity = WebUtility.UrlEncode(address.City);
                var encodedPostalCode = WebUtility.UrlEncode(address.PostalCode);
                var auth = StaticConfigurationManager.GetSmartyStreetAuth();

                var base_url = StaticConfigurationManager.GetStaticValue("smartystreets_base_url") ?? "https://us-street.api.smartystreets.com/";
                // Credentials from configuration travel in the query string. Up to ten candidates
                // are requested, but only the first is read.
                var resource = $"street-address?auth-id={auth?.AuthId}&auth-token={auth?.AuthToken}&license={auth?.LicenseName}&street={encodedStreet}&city={encodedCity}&state={address.StateProvince}&zipcode={encodedPostalCode}&candidates=10";

                var response = await HttpHelper.ExecuteRequest<System.Collections.Generic.IEnumerable<AddressVerificationResultDto>>(base_url, resource);
                var result = response?.FirstOrDefault();

                // Valid only when the first candidate has match code "Y"; no result or no match
                // code gives false.
                var isValid = result != null && result?.Analysis?.MatchCode != null ? result?.Analysis?.MatchCode == "Y" : false;

                return new AddressVerificationResult
                {
                    IsValid = isValid,
                    MatchCode = result?.Analysis?.MatchCode,
                    IsPOBox = result?.Metadata?.RecordType == "P",
                };
            }
            catch (Exception ex)
            {
                Logging.LogError($"error verifying address", ex);
            }

            // Reached only after a logged exception, so a failed check lets the address through as
            // valid.
            return new AddressVerificationResult { IsValid = true };
        }
    }
}
