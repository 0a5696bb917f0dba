using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The profile's address book and saved cards, and order history, for the seeded customer
    /// jane@example.com (address "Home", saved Visa ************1111, two past orders).
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// First-run onboarding (United States, push and location "not now", Female), then More,
        /// My profile and the log-in; ends on the profile page.
        /// </summary>
        private const string OnboardAndLogIn = "tap 2; tap 2; tap 2; tap 1; tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 Password1; tap 5";

        /// <summary>
        /// From the tabs of a returning start: More, My profile.
        /// </summary>
        private const string Profile = "tap 9; tap 1";

        /// <summary>
        /// The new-address form filled for "Work" at 500 5th Ave, New York; the zip is typed next.
        /// </summary>
        private const string WorkAddress = "tap 4; type 2 Work; type 3 Jane; type 4 Doe; type 5 500 5th Ave; type 7 New York; type 8 NY - New York; type 9 2125550147";

        [Fact]
        public void NewAddressIsRefusedWithAnInvalidZipThenSavedOnTheServer()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn);
            var output = phone.Start(Profile + "; " + WorkAddress + "; type 6 1011; type 6 10110; tap 10");
            var invalid = Phone.ScreenAfter(output, "type 6 1011");
            Assert.Contains("Label \"Zip code is invalid\"", invalid);
            Assert.Contains("Button \"Continue\" (disabled)", invalid);
            Assert.Contains("Label \"New York, NY 10110\"", Phone.LastScreen(output));

            // A new start reads the list from the server.
            var profile = Phone.LastScreen(phone.Start(Profile));
            Assert.Contains("Label \"Work\"", profile);
            Assert.Contains("Label \"500 5th Ave \"", profile);
        }

        [Fact]
        public void ADuplicateNameIsRefusedAndAnUnverifiedStreetIsSavedOnlyWhenAccepted()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn);
            var output = phone.Start(Profile + "; " + WorkAddress.Replace("type 2 Work", "type 2 Home").Replace("500 5th Ave", "77 Sunset Blvd")
                + "; type 6 10110; tap 10; tap 2; type 2 Studio; tap 10; tap 3; tap 10; tap 2");
            Assert.Contains("Label \"An address with this name already exists.\"", Phone.ScreenAfter(output, "tap 10"));
            Assert.Contains("could not be verified", Phone.ScreenAfter(output, "tap 10", "type 2 Studio"));
            // Cancel keeps the form; the second answer saves it.
            Assert.Contains("# AddressPage", Phone.ScreenAfter(output, "tap 3", "type 2 Studio"));
            var profile = Phone.LastScreen(output);
            Assert.Contains("Label \"Studio\"", profile);
            Assert.Contains("Label \"77 Sunset Blvd \"", profile);
        }

        [Fact]
        public void AnEditedAddressAndADeletedOneShowInTheList()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn);
            var output = phone.Start(Profile + "; tap 3; tap 5; type 5 150 W 34th St; type 6 10001; tap 10; tap 6");
            var edited = Phone.ScreenAfter(output, "tap 10");
            Assert.Contains("Label \"150 W 34th St \"", edited);
            Assert.Contains("Label \"New York, NY 10001\"", edited);
            Assert.DoesNotContain("350 5th Ave", edited);
            Assert.DoesNotContain("Label \"Home\"", Phone.LastScreen(output));
        }

        [Fact]
        public void ANewCardShowsWithItsExpiryAndItsDeleteAsksFirst()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn);
            var output = phone.Start(Profile + "; tap 8; type 2 5555555555554444; type 3 11/2030; type 4 123; tap 5; tap 8; tap 11; tap 3; tap 11; tap 2");
            var added = Phone.ScreenAfter(output, "tap 5");
            Assert.Contains("Label \"4444\"\n      Label \"11/2030\"", added);
            var ask = Phone.ScreenAfter(output, "tap 11");
            Assert.Contains("Label \"Are you sure you want to delete this credit card?\"", ask);
            Assert.Contains("Label \"Expires 11/2030\"", ask);
            // Cancel keeps the card, Delete removes it.
            Assert.Contains("Label \"4444\"", Phone.ScreenAfter(output, "tap 3", "tap 11"));
            var profile = Phone.LastScreen(output);
            Assert.DoesNotContain("4444", profile);
            Assert.Contains("Label \"1111\"", profile);
        }

        [Fact]
        public void AnEditedCardNeedsItsFullNumberAndARefusedCardStaysOnItsPage()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn);
            var output = phone.Start(Profile + "; tap 7; tap 9; type 3 12/2031; type 2 4111111111111111; tap 5"
                + "; tap 8; type 2 4111111111111112; type 3 11/2030; type 4 123; tap 5");
            // The masked number of the saved card is not enough to save it anew.
            Assert.Contains("Button \"Continue\" (disabled)", Phone.ScreenAfter(output, "type 3 12/2031"));
            Assert.Contains("Label \"1111\"\n      Label \"12/2031\"", Phone.ScreenAfter(output, "tap 5"));
            // 4111111111111112 fits the Visa rules but fails the server's check digit.
            var refused = Phone.LastScreen(output);
            Assert.Contains("Label \"The card details are incorrect. Please check them and try again.\"", refused);
        }

        [Fact]
        public void AnOrderPlacedInTheAppIsListedInOrderHistoryWithItsLines()
        {
            using var phone = new Phone();
            var addToBag = "resume https://outletshop.app.example/p?af_dp=" + Uri.EscapeDataString("outletshop-app://addtobag/M-HOOD-GRY-L/quantity/1");

            // Bag, checkout, shipping to "Home", the saved Visa with its security code, the saved
            // billing address opened for editing and left, purchase.
            phone.Start(OnboardAndLogIn);
            var output = phone.Start(addToBag + "; tap 1; tap 7; tap 2; tap 6; tap 8; tap 3; tap 4; tap 8; tap 4; tap 2; type 2 123; tap 3; tap 5; tap 13; tap 7");
            var billing = Phone.ScreenAfter(output, "tap 5", "type 2 123");
            Assert.Contains("Entry \"Home\"", billing);
            Assert.Contains("Entry \"350 5th Ave\"", billing);
            var confirmation = Phone.LastScreen(output);
            Assert.Contains("# PurchaseConfirmationPage", confirmation);
            var number = Regex.Match(confirmation, "Label \"Order number\"\n  Label \"(\\d+)\"").Groups[1].Value;

            var history = Phone.LastScreen(phone.Start("tap 9; tap 2"));
            Assert.Contains($"[2] StackLayout\n      Label \"{number}\"", history);
            var details = Phone.LastScreen(phone.Start("tap 9; tap 2; tap 2"));
            Assert.Contains($"Label \"{number}\"", details);
            Assert.Contains("Label \"Logo Pullover Hoodie\"\n    Label \"Heather Grey\"\n    Label \"L\"", details);
        }
    }
}
