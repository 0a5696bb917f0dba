/*
 * Drives the app through Phone command scripts and checks each result twice: on the rendered
 * screen text, and on the basket the server holds, read back over its shop API. GuestBagOfTwo and
 * LogInAtCheckout are shared starting points that CheckoutTests also uses. Server logs in again on
 * every call, so it can run before, between or after app starts. Screens are plain text, so
 * assertions match label lines, or split the output on the screen separator or on product labels.
 * The last test skips the screens and calls the app's API classes in this process, which is why
 * the class joins the InProcessApp collection.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The bag: lines and totals as the server holds them, size and colour edits, removal, coupons,
    /// gift cards, the guest bag joining the customer's bag, and the basket rules behind them.
    /// </summary>
    [Collection(InProcessApp.Collection)]
    public class BagTests
    {
        internal const string Jane = "jane@example.com";

        /// <summary>
        /// A first start: onboarding (United States, push and location "not now", Female), then as a
        /// guest the black tee in XS (14.99, 20 % off tops) and the ivory blouse in XS (49.50, the
        /// same promotion) go into the bag: 51.59 together.
        /// </summary>
        internal static void GuestBagOfTwo(Phone phone)
        {
            // The prices in the summary trace as 14.99 × 0.8 = 11.992, shown as 11.99, plus 49.50
            // × 0.8 = 39.60, which gives 51.59.
            phone.Start("tap 2; tap 2; tap 2; tap 1; tap 3; tap 2; tap 3; tap 9; tap 1; tap 1; tap 13; tap 9; tap 1");
        }

        /// <summary>
        /// Checkout from the bag tab asks for a login; the customer logs in there, and the checkout
        /// sheet opens, followed by the given commands.
        /// </summary>
        internal static string LogInAtCheckout(Phone phone, string then = null, string email = Jane)
        {
            // The extra commands are joined on with "; ", so they run in the same start right
            // after the checkout sheet opens. When then is null the start ends with the login. The
            // given email always logs in with Password1.
            return phone.Start($"tap 7; tap 12; tap 2; type 2 {email}; tap 3; type 3 Password1; tap 5" + (then == null ? "" : "; " + then));
        }

        /// <summary>
        /// A server call as the customer (credentials login, then the bearer token); "{cid}" in the
        /// path becomes the customer id.
        /// </summary>
        internal static JToken Server(Phone phone, HttpMethod method, string path, object body = null, string email = Jane)
        {
            // Each call builds its own client and logs in afresh, so no token outlives the call.
            using var http = new HttpClient { BaseAddress = new Uri(phone.ServerUrl) };
            // Paths not starting with "/" are taken relative to this shop API prefix. Paths that
            // do start with it go to the server root, as the order history call in CheckoutTests
            // does.
            var shop = "/s/ObdenoUS/dw/shop/v19_5/";
            var auth = new HttpRequestMessage(HttpMethod.Post, shop + "customers/auth?client_id=obdeno-local-client-id")
            {
                Content = new StringContent("{\"type\":\"credentials\"}", Encoding.UTF8, "application/json")
            };
            auth.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":Password1")));
            var login = http.Send(auth);
            var customer = JObject.Parse(login.Content.ReadAsStringAsync().Result);
            // Reads customer_id from the login response and puts it in place of every {cid} in the
            // path.
            var request = new HttpRequestMessage(method, (path.StartsWith("/") ? path : shop + path).Replace("{cid}", (string)customer["customer_id"]));
            // The bearer token comes back in the login response's Authorization header, not its
            // body, and is reused as it is. GetValues throws if the login sent no such header.
            request.Headers.Add("Authorization", login.Headers.GetValues("Authorization").First());
            request.Headers.Add("Ocp-Apim-Subscription-Key", "local-subscription-key");
            if (body != null)
            {
                // Any object is serialised to JSON through JToken.FromObject, so both anonymous
                // objects and arrays of them work, as the item posts below show.
                request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            }
            return JToken.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The customer's basket on the server, or null.
        /// </summary>
        internal static JToken ServerBasket(Phone phone, string email = Jane) => Server(phone, HttpMethod.Get, "customers/{cid}/baskets", email: email)["baskets"]?.FirstOrDefault();

        /// <summary>
        /// The server basket is seeded with the men's tee and the women's XS tee before the app
        /// runs. The guest then holds the XS tee at quantity 2 plus the blouse. The merged total
        /// traces as 2 × 11.99 + 39.60 + 12.99 = 76.57, with the tote adding nothing.
        /// </summary>
        [Fact]
        public void AGuestBagJoinsTheCustomersBagOnLoginAndTheMergedBagShowsTheServersTotalAfterARestart()
        {
            using var phone = new Phone();
            var basket = Server(phone, HttpMethod.Post, "baskets", new { });
            Server(phone, HttpMethod.Post, $"baskets/{basket["basket_id"]}/items", new[] { new { product_id = "M-TEE-BLK-M", quantity = 1 }, new { product_id = "W-TEE-BLK-XS", quantity = 1 } });
            GuestBagOfTwo(phone);
            // On a later start the guest adds the tee again: its line holds 2 on the next start.
            phone.Start("tap 3; tap 2; tap 3; tap 9; tap 1");

            // ScreenAfter takes the screen after the first tap 7 of the login run. That is the bag
            // tab, still holding the guest bag before the login.
            var guestBag = Phone.ScreenAfter(LogInAtCheckout(phone), "tap 7");
            var bag = Phone.LastScreen(phone.Start("tap 7"));

            // Cuts the screen text down to the part between the tee's label and the blouse's
            // label, so the quantity 2 is checked on the tee's line and not on the blouse's.
            Assert.Contains("Label \"Quantity\"\n    Label \"2\"", guestBag.Split("Label \"Essential Logo Tee\"")[1].Split("Label \"Satin Button Blouse\"")[0]);
            var server = ServerBasket(phone);
            // The higher quantity wins the merge; 76.57 passes the free-tote threshold of 60, so the app adds the free gift too.
            Assert.Equal(new[] { "A-TOTE-NAT-OS", "M-TEE-BLK-M", "W-BLOUSE-IVR-XS", "W-TEE-BLK-XS" }, server["product_items"].Select(i => (string)i["product_id"]).OrderBy(i => i));
            Assert.Equal(2, (int)server["product_items"].Single(i => (string)i["product_id"] == "W-TEE-BLK-XS")["quantity"]);
            Assert.Equal(76.57m, (decimal)server["order_total"]);
            Assert.Contains("Label \"Essential Logo Tee\"", bag);
            Assert.Contains("Label \"Satin Button Blouse\"", bag);
            Assert.Contains("Label \"Classic Crew Tee\"", bag);
            Assert.Contains("Label \"Total\"\n    Label \"$76.57\"", bag);
        }

        [Fact]
        public void ANewSizeKeepsOneLineTheSameSizeAgainChangesNothingAndRemovingALineLowersTheTotal()
        {
            using var phone = new Phone();
            GuestBagOfTwo(phone);
            LogInAtCheckout(phone);

            // Changing the XS tee to M must leave a single tee line, not an M line beside the XS
            // one. On the server the line's product id becomes W-TEE-BLK-M.
            var resized = Phone.LastScreen(phone.Start("tap 7; tap 3; tap 4"));
            Assert.Single(resized.Split("Essential Logo Tee").Skip(1));
            Assert.Contains("[3] Label \"M\"", resized);
            Assert.Equal(new[] { "W-BLOUSE-IVR-XS:1", "W-TEE-BLK-M:1" }, ServerBasket(phone)["product_items"].Select(i => $"{i["product_id"]}:{i["quantity"]}").OrderBy(i => i));

            // The same taps pick M again, and the server basket still has two lines, so
            // re-choosing the current size adds nothing.
            var again = Phone.LastScreen(phone.Start("tap 7; tap 3; tap 4"));
            Assert.Contains("[3] Label \"M\"", again);
            Assert.Equal(2, ServerBasket(phone)["product_items"].Count());

            var removed = Phone.LastScreen(phone.Start("tap 7; tap 10"));
            Assert.DoesNotContain("Label \"Satin Button Blouse\"", removed);
            // Removing the blouse leaves only the M tee at its discounted 11.99.
            Assert.Contains("Label \"Total\"\n    Label \"$11.99\"", removed);
            Assert.Equal(11.99m, (decimal)ServerBasket(phone)["order_total"]);
        }

        [Fact]
        public void AColourChangeOnAJeanLineKeepsItsSizeWithTheInseam()
        {
            using var phone = new Phone();
            // This onboarding path differs from GuestBagOfTwo and leaves a jean in the bag, whose
            // size must still read 26x30 after the colour change.
            phone.Start("tap 2; tap 2; tap 2; tap 1; tap 3; tap 3; tap 3; tap 9; tap 1");

            phone.Start("tap 7; tap 2; tap 3");
            var bag = Phone.LastScreen(phone.Start("tap 7"));

            Assert.Contains("Image W-JEAN-BLK-1", bag);
            Assert.Contains("[2] Label \"Black Rinse\"", bag);
            Assert.Contains("[3] Label \"26x30\"", bag);
        }

        [Fact]
        public void AValidCouponLowersTheTotalAndAnInvalidOneIsRefused()
        {
            using var phone = new Phone();
            GuestBagOfTwo(phone);
            LogInAtCheckout(phone);

            // BOGUS is tried first, so the refusal shows before a valid code goes in on the same
            // sheet. SAVE10 then takes 10 % of 51.59 = 5.159, shown as 5.16, leaving 46.43.
            var output = phone.Start("tap 7; tap 11; type 3 BOGUS; tap 4; tap 2; type 3 SAVE10; tap 4; tap 1");

            Assert.Contains("Label \"The promo code is invalid.\"", output);
            Assert.Contains("Label \"SAVE10 - $5.16\"", output);
            Assert.Contains("Label \"Total\"\n    Label \"$46.43\"", Phone.LastScreen(output));
            var server = ServerBasket(phone);
            Assert.Equal("SAVE10", (string)server["coupon_items"].Single()["code"]);
            Assert.Equal(46.43m, (decimal)server["order_total"]);
        }

        [Fact]
        public void AGiftCardWithABalancePaysPartOfTheTotalAndRemovingASecondCardKeepsTheFirst()
        {
            using var phone = new Phone();
            GuestBagOfTwo(phone);
            LogInAtCheckout(phone);

            // Three card numbers and PINs are entered. The asserts expect one refusal, one card
            // paying 50.00 and one paying the remaining 1.59, then the removal of the 1.59 card.
            var output = phone.Start("tap 7; tap 11; tap 5; type 2 6006 4900 0000 0001; type 3 11111111; tap 4; tap 2; "
                + "type 2 6006 4912 3456 7890; type 3 12345678; tap 4; tap 6; type 2 6006 4998 7654 3210; type 3 87654321; tap 4; tap 4; tap 1");
            var screens = output.Split("\n----\n");
            // Three screens from the end is the discount list after the removal, so only the 50.00
            // card with its Remove button should be left there.
            var discounts = screens[screens.Length - 3];
            var bag = Phone.LastScreen(output);

            Assert.DoesNotContain("Number is invalid", output);
            Assert.Contains("Label \"Invalid gift card\"", output);
            Assert.Contains("Label \"Gift card - $1.59\"", output);
            Assert.Contains("Label \"Gift card - $50.00\"\n  [3] Button \"Remove\"", discounts);
            Assert.DoesNotContain("$1.59", discounts);
            // The bag still asks for 51.59 − 50.00 = 1.59.
            Assert.Contains("Label \"Total\"\n    Label \"$1.59\"", bag);
        }

        [Fact]
        public void RewardsAppliedAndRemovedShowTheServersTotalInTheBagAtOnce()
        {
            using var phone = new Phone();
            GuestBagOfTwo(phone);
            LogInAtCheckout(phone);

            // The rewards are applied and then removed from the discounts sheet in one start.
            // Screens are picked by their position in the output.
            var output = phone.Start("tap 7; tap 11; tap 2; tap 1; tap 11; tap 2; tap 1");
            var screens = output.Split("\n----\n");

            // Jane's 10.00 of rewards off 51.59.
            Assert.Contains("Label \"Total\"\n    Label \"$41.59\"", screens[4]);
            Assert.Contains("Label \"Outlet List rewards - $10.00\"\n  [2] Button \"Remove\"", screens[5]);
            Assert.Contains("Label \"Total\"\n    Label \"$51.59\"", Phone.LastScreen(output));
        }

        [Fact]
        public void OverTheThresholdTheGiftChosenOfTwoBecomesTheBonusLine()
        {
            using var phone = new Phone();
            // Seeding the men's tee lifts the merged bag to 51.59 + 12.99 = 64.58, which is over
            // the gift threshold of 60, so a choice of two gifts appears.
            var basket = Server(phone, HttpMethod.Post, "baskets", new { });
            Server(phone, HttpMethod.Post, $"baskets/{basket["basket_id"]}/items", new[] { new { product_id = "M-TEE-BLK-M", quantity = 1 } });
            GuestBagOfTwo(phone);
            LogInAtCheckout(phone);

            var output = phone.Start("tap 7; tap 16; tap 3");

            Assert.Contains("Label \"Choose a gift\"\n  [2] Button \"Canvas Logo Tote\"\n  Label \"✓\"\n  [3] Button \"Logo Baseball Cap\"", output);
            Assert.Contains("[16] Image A-CAP-BLK-1\n    Label \"Logo Baseball Cap\"", Phone.LastScreen(output));
            var server = ServerBasket(phone);
            // The bonus line keeps the id bonus-GWP-TOTE even when the cap is the chosen gift. The
            // total stays 64.58, so the gift adds nothing.
            Assert.Equal("A-CAP-BLK-OS", (string)server["product_items"].Single(i => (string)i["bonus_discount_line_item_id"] == "bonus-GWP-TOTE")["product_id"]);
            Assert.Equal(64.58m, (decimal)server["order_total"]);
        }

        [Fact]
        public async Task BasketTotalsFollowAddEditCouponShippingChangeAndRemovalThroughTheAppsApi()
        {
            // Uses the app's container, set up by the InProcessApp fixture, rather than a Phone.
            // The new GUID in the email gives every run a fresh customer.
            var api = AppContainer.Resolve<IOcapiShopApi>();
            await AppContainer.Resolve<UserManager>().RegisterUser(new User { Email = $"bag-{Guid.NewGuid():N}@example.com", Password = "Password1", FirstName = "Bea", LastName = "Bag" });

            var bag = await api.GetShoppingBag();
            // 11.99 is the women's tee after 20 % off tops. The men's tee adds 12.99, for 24.98.
            bag = await api.AddToShoppingBag(new BagItem { SkuCode = "W-TEE-BLK-M", Quantity = 1 }, bag.BagId, "me");
            Assert.Equal(11.99m, bag.SubTotal);
            bag = await api.AddToShoppingBag(new BagItem { SkuCode = "M-TEE-BLK-M", Quantity = 1 }, bag.BagId, "me");
            Assert.Equal(24.98m, bag.SubTotal);

            var menTee = bag.Items.Single(i => i.SkuCode == "M-TEE-BLK-M");
            // The line is edited by its id to size L and quantity 2, giving 11.99 + 2 × 12.99 =
            // 37.97.
            bag = await api.EditItem(new BagItem { Id = menTee.Id, SkuCode = "M-TEE-BLK-L", Quantity = 2 }, bag.BagId);
            Assert.Equal(37.97m, bag.SubTotal);

            bag = await api.AddCouponToBag("SAVE10", bag.BagId);
            // 37.97 × 0.9 = 34.173, shown as 34.17. Tax stays 0 until a shipping address is set.
            Assert.Equal(34.17m, bag.SubTotal);
            Assert.Equal(0m, bag.Tax);

            await api.SetShippingAddress(new Address { FirstName = "Bea", LastName = "Bag", StreetAddress = "500 5th Ave", City = "New York", StateProvince = "NY", PostalCode = "10110", Phone = "2125550100" }, bag.BagId, "me");
            var methods = await api.GetShippingMethods(bag.BagId, "me");
            bag = await api.SetShippingMethod(methods.Single(m => m.Id == "standard"), bag.BagId, "me");
            // Tax is 8.875 % of goods plus shipping: (34.17 + 7.95) × 0.08875 = 3.74, for a total
            // of 45.86. With UPES it is (34.17 + 15.95) × 0.08875 = 4.45, for a total of 54.57.
            Assert.Equal((7.95m, 3.74m, 45.86m), (bag.ShippingTotal, bag.Tax, bag.Total));
            bag = await api.SetShippingMethod(methods.Single(m => m.Id == "UPES"), bag.BagId, "me");
            Assert.Equal((15.95m, 4.45m, 54.57m), (bag.ShippingTotal, bag.Tax, bag.Total));

            bag = await api.RemoveFromShoppingBag(bag.Items.Single(i => i.SkuCode == "W-TEE-BLK-M"), bag.BagId);
            // The coupon still applies after the removal: 25.98 × 0.9 = 23.38, then (23.38 +
            // 15.95) × 0.08875 = 3.49, for a total of 42.82.
            Assert.Equal((23.38m, 3.49m, 42.82m), (bag.SubTotal, bag.Tax, bag.Total));

            // PayPal is sent for the amount passed in, not the amount the payment held before.
            bag = await api.AddPayment(new Payment { PaymentMethodId = "PayPal", Amount = 5m }, bag.BagId, bag.Total);
            Assert.Equal(42.82m, bag.Payments.Single(p => p.PaymentMethodId == "PayPal").Amount);
        }
    }
}
