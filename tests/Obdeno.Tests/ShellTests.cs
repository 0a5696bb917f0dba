/*
 * Covers the navigation shell: tab stacks, back, sign-in gates, alerts, action sheets, the More
 * menu, region changes and the forced update. Most tests walk onboarding and a script, reading
 * steps[i] as the screen after the i-th command. The update test edits remote-config.json in the
 * data folder before the first Start, so the app reads the changed minimum version at launch.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The shell: tabs, back, dialogs, alerts and action sheets, the More page, resume, change
    /// region and the forced update.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// Starts from the More page: My profile, then the log-in form with email and password.
        /// </summary>
        private const string LogInJaneFromMyProfile = "tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 Password1; tap 5";

        [Fact]
        public void TabsKeepTheirStacksBackPopsThenLeavesTheAppAndTheAppGoesOnAfterResume()
        {
            using var phone = new Phone();

            // Shop, More, back to Shop, the back arrow, Shop again, two Android backs, resume and
            // Bag.
            var steps = phone.Walk("tap 3; tap 8; tap 7; tap 1; tap 3; back; back; resume; tap 7");
            Assert.Contains("# CategoryPage", steps[0]);
            Assert.Contains("# MorePage", steps[1]);
            Assert.Contains("# CategoryPage", steps[2]);   // the Shop tab kept its pushed page
            Assert.Contains("# HomePage", steps[3]);       // back arrow
            Assert.Contains("# CategoryPage", steps[4]);
            Assert.Contains("# HomePage", steps[5]);       // Android back pops
            // The second back at the root leaves the app, and the bare resume brings it back.
            Assert.Contains("(the app is in the background)", steps[6]);
            Assert.Contains("# HomePage", steps[7]);
            Assert.Contains("# MyBagPage", steps[8]);
            Assert.Contains("Your bag is empty", steps[8]);
        }

        [Fact]
        public void CancellingSignInOnAnAuthOnlyTabLeavesThePreviousTabSelected()
        {
            using var phone = new Phone();

            // The loyalty tab needs a sign-in; back cancels the gate.
            var steps = phone.Walk("tap 10; back");
            Assert.Contains("# AuthenticationPage", steps[0]);
            Assert.Contains("# HomePage", steps[1]);
            // The shop tab stays checked and the loyalty icon is never selected.
            Assert.Contains("[6] StateView (checked)\n    Image menu_icon_shop_selected", steps[1]);
            Assert.DoesNotContain("menu_icon_loyalty_selected", steps[1]);
        }

        [Fact]
        public void TheMorePageListsItsMenuAndOpensEachEntry()
        {
            using var phone = new Phone();

            // Each pair opens a menu entry and returns. The last two open the region warning
            // twice, closing it once by back and once by Cancel.
            var steps = phone.Walk("tap 9; tap 1; tap 1; tap 2; back; tap 3; tap 1; tap 4; back; tap 6; tap 2; back; tap 5; back; tap 5; tap 3");
            foreach (var entry in new[] { "My profile", "Order history", "Inbox", "Store locator", "Country and language", "Help and information" })
                Assert.Contains($"Button \"{entry}\"", steps[0]);
            Assert.Contains("# AuthenticationPage", steps[1]);   // My profile asks to sign in
            Assert.Contains("# MorePage", steps[2]);             // a tap outside closes the dialog
            Assert.Contains("# AuthenticationPage", steps[3]);   // Order history too
            Assert.Contains("# MorePage", steps[4]);             // back closes it
            Assert.Contains("# InboxMessagesPage", steps[5]);
            Assert.Contains("# MorePage", steps[6]);
            Assert.Contains("WebView http://127.0.0.1:5080/pages/en-us/store-locator?ismobileapp=1", steps[7]);
            Assert.Contains("# MorePage", steps[8]);
            Assert.Contains("# InfoPage", steps[9]);
            Assert.Contains("Button \"Terms and conditions\"", steps[9]);
            Assert.Contains("[browser] http://127.0.0.1:5080/pages/en-us/customer-service", steps[10]);
            Assert.Contains("# MorePage", steps[11]);
            Assert.Contains("# ChangeRegionWarningDialogPage", steps[12]);
            Assert.Contains("# MorePage", steps[13]);
            Assert.Contains("# ChangeRegionWarningDialogPage", steps[14]);
            Assert.Contains("# MorePage", steps[15]);            // Cancel
        }

        [Fact]
        public void AnAlertClosesOnOkAndAnActionSheetClosesOnAChoiceOrBack()
        {
            using var phone = new Phone();

            // A wrong password raises an alert that OK closes. From More the script then opens a
            // product, where the size sheet closes on a choice and then on back.
            var steps = phone.Walk("tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 wrong; tap 5; tap 2; " +
                "tap 1; tap 7; tap 3; tap 2; tap 3; tap 7; tap 3; tap 7; back");
            Assert.Contains("# SimpleModal", steps[6]);
            Assert.Contains("The email or password is incorrect. Please try again.", steps[6]);
            Assert.Contains("# LogInPage", steps[7]);
            Assert.Contains("# MorePage", steps[8]);
            Assert.Contains("# ActionSheetPage", steps[13]);
            Assert.Contains("Label \"Size\"", steps[13]);
            // Picking S changes the style shown on the product page.
            Assert.Contains("Label \"Style W-TEE-BLK-S\"", steps[14]);
            Assert.Contains("# ActionSheetPage", steps[15]);
            Assert.Contains("# ProductPage", steps[16]);
            Assert.DoesNotContain("# ActionSheetPage", steps[16]);
        }

        [Fact]
        public void ChangingTheCountryRelabelsTheAppAndSignsOutButTheSameCountryKeepsTheUser()
        {
            using var phone = new Phone();

            // The seeded member logs in, then changes region twice: first to the same country,
            // then to another country and language, going back once from the language list.
            var steps = phone.Walk($"tap 9; {LogInJaneFromMyProfile}; tap 1; " +
                "tap 5; tap 2; tap 2; tap 1; tap 1; " +
                "tap 5; tap 2; tap 3; tap 3; tap 3; tap 2; tap 1");
            Assert.Contains("Label \"Jane Doe\"", steps[6]);
            Assert.Contains("# ChangeRegionWarningDialogPage", steps[8]);
            Assert.Contains("# SelectCountryPage", steps[9]);
            Assert.Contains("Button \"Country and language\"", steps[10]);
            // Choosing the country already in use keeps the session.
            Assert.Contains("Label \"Jane Doe\"", steps[11]);             // same country: still signed in
            Assert.Contains("# SelectLanguagePage", steps[15]);
            Assert.Contains("# SelectCountryPage", steps[16]);            // Back from the language goes to the country
            Assert.Contains("# SelectLanguagePage", steps[17]);
            // The More page is relabelled in the new language.
            Assert.Contains("Button \"Pays et langue\"", steps[18]);
            Assert.Contains("Label \"Plus\"", steps[18]);
            Assert.Contains("# AuthenticationPage", steps[19]);           // another country signed Jane out
        }

        [Fact]
        public void ARaisedMinimumVersionStopsTheAppOnTheUpdatePage()
        {
            using var phone = new Phone();
            var remoteConfig = Path.Combine(phone.DataFolder, "ObdenoDroid", "remote-config.json");
            var config = JObject.Parse(File.ReadAllText(remoteConfig));
            // The minimum Android version in the static values is raised to 99.0.
            config["static_values"].First(v => (string)v["Id"] == "android_min_version")["Value"] = "99.0";
            File.WriteAllText(remoteConfig, config.ToString());

            // The taps run after launch, but no tab page may ever show.
            var output = phone.Start("tap 2; back; tap 1");
            // The app sends the user to the store page before stopping.
            Assert.Contains("[store] market://details?id=com.outletshop.app", output);
            Assert.Contains("# ForceAppUpdatePage", Phone.LastScreen(output));
            Assert.DoesNotContain("# TabbedPage", output);
        }
    }
}
