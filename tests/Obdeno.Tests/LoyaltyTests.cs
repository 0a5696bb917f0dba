/*
 * Drives the Loyalty tab and the inbox through scripted taps on a Phone, where each test gets its
 * own data folder and test server. Member tests first run a Start that onboards and logs in. A
 * second Start then launches again from the same data folder, so it begins signed in, on the tabs.
 * Assertions cut single screens out of the returned transcript with ScreenAfter and LastScreen.
 * They match the text rendering of views: "# Page" headers, quoted labels and bracketed tap
 * indices.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The Loyalty tab of a member (jane@example.com: card 770000000001, 340 points, 10 $ rewards;
    /// john@example.com: rewards expired) and the inbox.
    /// </summary>
    public class LoyaltyTests
    {
        /// <summary>
        /// First-run onboarding (United States, push and location "not now", Female), then More,
        /// My profile and the log-in.
        /// </summary>
        private static string OnboardAndLogIn(string email) => $"tap 2; tap 2; tap 2; tap 1; tap 9; tap 1; tap 2; type 2 {email}; tap 3; type 3 Password1; tap 5";

        [Fact]
        public void AMembersTabShowsPointsRewardsAndThisYearsSpendThenItsOffersAndChallenges()
        {
            // The phone's server and data folder live until the end of the method, so the order
            // placed below is what the loyalty summary later reads.
            using var phone = new Phone();
            phone.Start(OnboardAndLogIn("jane@example.com"));

            // An order this year: bag, checkout to "Home" with the saved Visa, purchase.
            var addToBag = "resume https://outletshop.app.example/p?af_dp=" + Uri.EscapeDataString("outletshop-app://addtobag/M-HOOD-GRY-L/quantity/1");
            // The resume feeds the app a link that puts one hoodie in the bag. The taps that
            // follow check out and purchase, then open the loyalty tab, an offer, a benefit and a
            // challenge.
            var output = phone.Start(addToBag + "; tap 1; tap 7; tap 2; tap 6; tap 8; tap 3; tap 4; tap 8; tap 4; tap 2; type 2 123; tap 4"
                + "; tap 2; tap 10; tap 2; tap 5; back; tap 7; back; tap 4; tap 5");
            // The total is taken from the screen printed by the first "tap 4" after the security
            // code is typed. The group keeps only digits and dots, so "$54.99" gives 54.99.
            var total = decimal.Parse(Regex.Match(Phone.ScreenAfter(output, "tap 4", "type 2 123"), "Label \"Total\"\n  Label \"\\$([0-9.]+)\"").Groups[1].Value);
            // This takes the first Subtotal in the whole transcript; \s* lets the price label sit
            // at any indentation.
            var subtotal = decimal.Parse(Regex.Match(output, "Label \"Subtotal\"\n\\s*Label \"\\$([0-9.]+)\"").Groups[1].Value);

            // Anchoring on the typed security code makes sure the "tap 10" found is the one made
            // after the purchase.
            var summary = Phone.ScreenAfter(output, "tap 10", "type 2 123");
            Assert.Contains("Label \"770000000001\"", summary);
            Assert.Contains("Label \"Outlet List rewards\"\n    Label \"$10.00\"", summary);
            // The points the server now holds: 340 and one for each whole dollar of the order's subtotal.
            Assert.Contains($"Label \"{340 + (int)subtotal}\"\n    Label \"points\"", summary);
            // The cast truncates, so a total of 54.99 is expected to show as "$54.00".
            Assert.Contains($"Label \"Spent this year\"\n    Label \"${(int)total}.00\"", summary);

            var offer = Phone.ScreenAfter(output, "tap 5", "type 2 123");
            Assert.Contains("# LoyaltyOfferPage", offer);
            Assert.Contains("Label \"SAVE10\"", offer);
            // The configured US/en benefit and promo follow the coupons by position; the spring sale is past its dates.
            var offers = Phone.ScreenAfter(output, "back");
            // The first "back" in the transcript leaves the coupon page, so this is the offers
            // list; the benefit and the promo must be rows 7 and 8.
            Assert.Contains("[7] StackLayout\n      Image offer_birthday\n      Label \"Birthday reward\"\n    [8] StackLayout\n      Image offer_double_points\n      Label \"Double points weekend\"", offers);
            Assert.DoesNotContain("Spring sale", offers);
            // "tap 7" after that back opens the benefit in row 7.
            var benefit = Phone.ScreenAfter(output, "tap 7", "back");
            Assert.Contains("# LoyaltyOfferPage", benefit);
            Assert.Contains("Label \"A gift for your birthday month.\"", benefit);
            // "tap 4" on the offers list opens the challenge.
            Assert.Contains("Label \"Complete your profile\"", Phone.ScreenAfter(output, "tap 4", "back"));
            // The script's final "tap 5" ends on the profile page.
            Assert.Contains("# UserProfilePage", Phone.LastScreen(output));
        }

        [Fact]
        public void ExpiredRewardsAreNotCounted()
        {
            using var phone = new Phone();

            phone.Start(OnboardAndLogIn("john@example.com"));
            // A single "tap 10" on the returning launch opens the loyalty tab.
            var summary = Phone.LastScreen(phone.Start("tap 10"));
            Assert.Contains("Label \"770000000004\"", summary);
            Assert.Contains("Label \"Outlet List rewards\"\n    Label \"$0.00\"", summary);
            // 55 points with $0.00 rewards shows that the expired rewards add nothing.
            Assert.Contains("Label \"55\"\n    Label \"points\"", summary);
        }

        [Fact]
        public void AGuestWhoDoesNotSignInForALoyaltyLinkStaysOnTheirPage()
        {
            using var phone = new Phone();

            var link = "https://outletshop.app.example/p?af_dp=" + Uri.EscapeDataString("outletshop-app://loyalty/offers");
            // A guest onboards, opens a tab with "tap 3", then resumes with the loyalty link; "tap
            // 1" on the sign-in gate declines.
            var output = phone.Start("tap 2; tap 2; tap 2; tap 1; tap 3; resume " + link + "; tap 1");
            // The link alone brings up the sign-in gate.
            Assert.Contains("# AuthenticationPage", Phone.ScreenAfter(output, "resume " + link));
            Assert.Contains("# CategoryPage", Phone.LastScreen(output));
        }

        [Fact]
        public void AMemberWhoseEmailHoldsAnAmpersandGetsTheSignUpCouponInOffers()
        {
            using var phone = new Phone();

            // Outlet List tab → gate → Sign up → form, then Offers.
            var output = phone.Start("tap 2; tap 2; tap 2; tap 1; tap 10; tap 3; type 2 Ann; type 3 Lee; type 4 ann&bo@example.com; type 5 Secret1; tap 6; tap 8; tap 2");
            // The sign-up coupon shows as an image in the offers list.
            Assert.Contains("Image welcome15_en.png", Phone.LastScreen(output));
        }

        [Fact]
        public void ADeliveredMessageShowsUnreadNewestFirstAndOpensItsPage()
        {
            using var phone = new Phone();

            // Two messages are delivered in order, then More, Inbox, the top message, and back.
            var output = phone.Start("tap 2; tap 2; tap 2; tap 1; push Spring news http://127.0.0.1/pages/spring; push Summer sale http://127.0.0.1/pages/summer; tap 9; tap 3; tap 2; back");
            var inbox = Phone.ScreenAfter(output, "tap 3");
            // Each title must follow its own unread dot. [^•]* allows no other dot in between, so
            // Summer sale has to come first.
            Assert.Matches("Label \"•\"\n      Label \"Summer sale\"[^•]*Label \"•\"\n      Label \"Spring news\"", inbox);
            var message = Phone.ScreenAfter(output, "tap 2", "tap 3");
            Assert.Contains("# NotificationLandingPage", message);
            Assert.Contains("Label \"SUMMER SALE\"", message);
            Assert.Contains("WebView http://127.0.0.1/pages/summer", message);
            // Opened, it is read; the other stays unread.
            var after = Phone.LastScreen(output);
            // Read, the Summer sale title sits right under its row with no dot before it.
            Assert.Contains("[2] StackLayout\n      Label \"Summer sale\"", after);
            Assert.Contains("Label \"•\"\n      Label \"Spring news\"", after);
        }
    }
}
