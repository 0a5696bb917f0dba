/*
 * Runs checkout end to end through Phone command scripts that start from BagTests' guest bag and
 * its login at checkout. Each test then checks the screens and what the server holds. Unfinished
 * checkouts are read from the server basket. Placed orders are read from the customer's order
 * history through ServerOrder, which returns null when no order has the given number.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// Checkout from the bag, logged in as Jane with the tee and the blouse in the bag (51.59):
    /// shipping address and method, collect point, saved and new cards, Klarna, the summary, the
    /// order and its confirmation, and backing out of each step.
    /// </summary>
    public class CheckoutTests
    {
        /// <summary>
        /// The order the server holds under this number, from the customer's order history.
        /// </summary>
        private static JToken ServerOrder(Phone phone, string orderNo) =>
            BagTests.Server(phone, HttpMethod.Get, "/mobile/obdeno-us/order/history")["result"]["items"].FirstOrDefault(o => (string)o["customerOrderNumber"] == orderNo);

        [Fact]
        public void ANewAddressStandardShippingAndANewCardPlaceTheOrderTheConfirmationShows()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);

            var output = BagTests.LogInAtCheckout(phone, "tap 2; tap 7; type 2 Work; type 3 Jane; type 4 Doe; type 5 500 5th Ave; type 6 10110; type 7 New York; "
                + "type 8 NY - New York; type 9 2125550100; tap 10; tap 9; tap 3; tap 6; type 2 4111111111111111; type 3 12/2030; type 4 123; tap 6; tap 10; tap 4; tap 2");

            // 51.59 + 7.95 standard shipping + 8.875 % New York tax (5.28).
            var confirmation = Phone.LastScreen(output);
            Assert.Contains("# PurchaseConfirmationPage", confirmation);
            Assert.Contains("Label \"Order number\"\n  Label \"00001001\"", confirmation);
            Assert.Contains("Label \"2 Items\"", confirmation);
            Assert.Contains("Label \"Total\"\n  Label \"$64.82\"", confirmation);
            Assert.DoesNotContain("# SecurityCodePage", output);
            Assert.DoesNotContain("Google Pay", output);
            // The order is looked up on the server by the number the confirmation shows.
            var order = ServerOrder(phone, "00001001");
            Assert.Equal(64.82m, (decimal)order["summary"]["totalAmount"]);
            Assert.Equal(2, order["orderItems"].Count());
            Assert.Equal("500 5th Ave", (string)order["shippingInfo"]["addressLine1"]);
            // A basket emptied by the order may have no product_items at all, so a missing list
            // counts as empty.
            Assert.Empty(BagTests.ServerBasket(phone)["product_items"] ?? new JArray());
        }

        [Fact]
        public void ASavedCardAsksItsSecurityCodeBeforeTheOrderIsPlaced()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);

            // The security code is typed twice: first 12, which must be refused with the purchase
            // button disabled, then 123.
            var output = BagTests.LogInAtCheckout(phone, "tap 2; tap 6; tap 8; tap 3; tap 4; tap 8; tap 4; tap 2; type 2 12; type 2 123; tap 4");

            var screens = output.Split("\n----\n");
            // The first security code screen, before anything is typed, must show no validation
            // error.
            var asked = screens.First(s => s.Contains("# SecurityCodePage"));
            Assert.DoesNotContain("is invalid", asked);
            Assert.Contains(screens, s => s.Contains("Entry \"12\"") && s.Contains("Label \"Security code is invalid\"") && s.Contains("Button \"Complete purchase\" (disabled)"));
            Assert.Contains("Label \"Total\"\n  Label \"$64.82\"", Phone.LastScreen(output));
            // No address is typed in this run, so the order ships to the saved one.
            Assert.Equal("350 5th Ave", (string)ServerOrder(phone, "00001001")["shippingInfo"]["addressLine1"]);
        }

        [Fact]
        public void ACollectPointFoundByPostcodeBecomesTheShippingAddress()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);

            // 90210 is searched first and must find no point. 10001 then finds the Midtown Deli
            // point, which is chosen and given contact details.
            var output = BagTests.LogInAtCheckout(phone, "tap 2; tap 5; tap 6; type 2 90210; tap 3; type 2 10001; tap 3; tap 6; type 9 Jane; type 10 Doe; type 11 2125550147; tap 12");

            Assert.Contains("Label \"No pick-up locations found\"", output);
            var sheet = Phone.LastScreen(output);
            Assert.Contains("Label \"UPS Access Point - Midtown Deli 150 W 34th St\"", sheet);
            // 51.59 + 4.95 collect point shipping + 8.875 % New York tax (5.02).
            Assert.Contains("Label \"$61.56\"", sheet);
            var shipment = BagTests.ServerBasket(phone)["shipments"].Single();
            Assert.Equal("pudo", (string)shipment["shipping_method"]["id"]);
            // The point's name and street fill address1 and address2, and the first name typed in
            // the app fills first_name.
            Assert.Equal(("UPS Access Point - Midtown Deli", "150 W 34th St", "10001", "Jane"),
                ((string)shipment["shipping_address"]["address1"], (string)shipment["shipping_address"]["address2"], (string)shipment["shipping_address"]["postal_code"], (string)shipment["shipping_address"]["first_name"]));

            // With the collect point service out of reach, a postcode search shows an error and the app stays open.
            var config = Path.Combine(phone.DataFolder, "ObdenoDroid", "remote-config.json");
            // Only the hubbox base URL in the saved remote config changes. The next start reads
            // the file, so the postcode search fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace(phone.ServerUrl + "/hubbox/", "http://127.0.0.1:9/hubbox/"));
            Assert.Contains("Label \"Unable to load the page content.\"", phone.Start("tap 7; tap 12; tap 2; tap 5; tap 6; type 2 10001; tap 3"));
        }

        [Fact]
        public void KlarnaNotApprovedReturnsToTheCheckoutSheetAndKeepsTheBag()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);

            var output = BagTests.LogInAtCheckout(phone, "tap 2; tap 6; tap 8; tap 3; tap 2; tap 8; tap 4; tap 2; tap 2");

            Assert.Contains("# KlarnaPage", output);
            var sheet = Phone.LastScreen(output);
            Assert.Contains("# CheckOutPage", sheet);
            Assert.Contains("Label \"Klarna\"", sheet);
            Assert.DoesNotContain("# PurchaseConfirmationPage", output);
            // Two lines still in the basket and no order show that the unapproved payment left the
            // bag as it was.
            Assert.Equal(2, BagTests.ServerBasket(phone)["product_items"].Count());
            Assert.Null(ServerOrder(phone, "00001001"));
        }

        [Fact]
        public void GooglePayMadeReadyIsListedChosenAndRefusedAndKeepsTheBag()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);
            BagTests.LogInAtCheckout(phone);

            // Before the commands run, the callback sets the static GooglePayService.ReadyToPay to
            // true by reflection, through the android argument, so that Google Pay is offered.
            var output = phone.StartHere("tap 7; tap 12; tap 3; tap 9; tap 5",
                android => android.GetType("Android.DeviceServices.GooglePayService").GetProperty("ReadyToPay").SetValue(null, true));

            // Google Pay must be the first entry on the payment method page, already checked.
            Assert.Contains("# PaymentMethodPage\n  Label \"Payment method\"\n  [1] Button \"Close\"\n  [2] StackLayout\n    Image check\n    Image icon_google", output);
            Assert.Contains("[google pay] payment sheet: not paid", output);
            Assert.Contains("# CheckOutPage", Phone.LastScreen(output));
            Assert.Equal(2, BagTests.ServerBasket(phone)["product_items"].Count());
            Assert.Null(ServerOrder(phone, "00001001"));
        }

        [Fact]
        public void BackingOutOfACheckoutStepReturnsToTheFlow()
        {
            using var phone = new Phone();
            BagTests.GuestBagOfTwo(phone);

            // Back from: the collect point page, the summary, the security code page, the confirmation.
            var output = BagTests.LogInAtCheckout(phone, "tap 2; tap 5; tap 6; back; tap 2; tap 6; tap 8; tap 3; tap 4; tap 8; tap 4; back; "
                + "tap 4; tap 2; back; tap 4; tap 2; type 2 123; tap 4; back");

            // Splits the output at each back command. For each one it keeps the screen up to the
            // next separator and takes its first page header other than TabbedPage, which is the
            // page that back landed on.
            var afterBack = output.Split("\n> back\n").Skip(1).Select(s => s.Substring(0, s.IndexOf("\n----")).Split('\n').First(l => l.Contains("# ") && !l.Contains("# TabbedPage")).Trim());
            // Four backs give four headers in order. Back from the security code page returns to
            // the checkout sheet, and back from the confirmation goes home.
            Assert.Equal(new[] { "# ShippingMethodPage", "# CheckOutPage", "# CheckOutPage", "# HomePage" }, afterBack);
            // The order placed just before the last back must still exist.
            Assert.NotNull(ServerOrder(phone, "00001001"));
        }
    }
}
