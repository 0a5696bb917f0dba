/*
 * Checks that in-app links carried in a Branch link's af_dp, given to Phone.Start at launch or
 * with a resume command, open the matching screen or act on the bag or wishlist. Each result is
 * found with Phone.ScreenAfter by the exact command text that carried the link.
 */
using System;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// In-app links (outletshop-app://…) arriving through Branch as the link's af_dp, on launch
    /// and on resume, and the pages that open web links: the store locator and the info page.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// First-run onboarding: United States, push and location "not now", Female.
        /// </summary>
        private const string Onboard = "tap 2; tap 2; tap 2; tap 1";

        /// <summary>
        /// A Branch link carrying the in-app link.
        /// </summary>
        private static string Branch(string path) => "https://outletshop.app.example/p?af_dp=" + Uri.EscapeDataString("outletshop-app://" + path);

        [Fact]
        public void AProductLinkOnLaunchOpensThatProduct()
        {
            using var phone = new Phone();
            phone.Start(Onboard);

            // The link goes in as Start's second argument, so it arrives with the launch itself
            // rather than on a resume.
            var product = Phone.LastScreen(phone.Start("show", Branch("shop/product/M-HOOD")));
            Assert.Contains("# ProductPage", product);
            Assert.Contains("Label \"Logo Pullover Hoodie\"", product);
        }

        [Fact]
        public void AnAddToBagLinkOnLaunchShowsTheBagWithTheItem()
        {
            using var phone = new Phone();
            phone.Start(Onboard);

            var output = phone.Start("show; tap 1", Branch("addtobag/W-TEE-BLK-M/quantity/2"));
            Assert.Contains("Label \"Added to bag\"", Phone.ScreenAfter(output, "show"));
            var bag = Phone.LastScreen(output);
            Assert.Contains("# MyBagPage", bag);
            Assert.Contains("Label \"Essential Logo Tee\"", bag);
            // The quantity 2 from the link's path must show on the bag line, under size M.
            Assert.Contains("Label \"M\"\n    Label \"Quantity\"\n    Label \"2\"", bag);
        }

        [Fact]
        public void LinksOnResumeLandOnTheirScreens()
        {
            using var phone = new Phone();

            // Four resume commands run in one start, each carrying a different link. Each screen
            // is later found by its own resume command text.
            var output = phone.Start(Onboard + "; resume " + Branch("shop/products/women-tops/filter/c_refinementColor=White")
                + "; resume " + Branch("search/red+dress") + "; resume " + Branch("shop/outfit/SET-WKND") + "; resume " + Branch("more/store"));
            var filtered = Phone.ScreenAfter(output, "resume " + Branch("shop/products/women-tops/filter/c_refinementColor=White"));
            Assert.Contains("Image W-TEE-WHT-1", filtered);
            Assert.DoesNotContain("Image W-TEE-BLK-1", filtered);
            var search = Phone.ScreenAfter(output, "resume " + Branch("search/red+dress"));
            // The + in the search path becomes a space, and the query shows in upper case.
            Assert.Contains("Entry \"RED DRESS\"", search);
            Assert.Contains("Label \"Wrap Midi Dress\"", search);
            Assert.Contains("Label \"The Weekend Edit\"", Phone.ScreenAfter(output, "resume " + Branch("shop/outfit/SET-WKND")));
            Assert.Contains("store-locator?ismobileapp=1", Phone.LastScreen(output));
        }

        [Fact]
        public void ALoyaltyLinkOpensItsTabAndAWishlistLinkAddsItsProducts()
        {
            using var phone = new Phone();
            // Logs in as the default customer before any link arrives.
            phone.Start(Onboard + "; tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 Password1; tap 5");

            // The wishlist link lists two products separated by a comma, and both must land in the
            // wishlist.
            var output = phone.Start("resume " + Branch("loyalty/offers") + "; resume " + Branch("addtowishlist/W-TEE-BLK-M,M-TEE-BLK-L"));
            var offers = Phone.ScreenAfter(output, "resume " + Branch("loyalty/offers"));
            Assert.Contains("# LoyaltyMainPage", offers);
            Assert.Contains("Image save10_en.png", offers);
            var wishlist = Phone.LastScreen(output);
            Assert.Contains("# WishlistPage", wishlist);
            Assert.Contains("Label \"Essential Logo Tee\"", wishlist);
            Assert.Contains("Label \"Classic Crew Tee\"", wishlist);
        }

        [Fact]
        public void AnAddToBagLinkForAnUnknownProductOrNoQuantityIsRefused()
        {
            using var phone = new Phone();

            // An unknown product and quantity 0 are each refused with the same message, and the
            // bag opened at the end must still be empty.
            var output = phone.Start(Onboard + "; resume " + Branch("addtobag/NOPE-1/quantity/1") + "; tap 2; resume " + Branch("addtobag/W-TEE-BLK-M/quantity/0") + "; tap 2; tap 7");
            Assert.Contains("Label \"Unable to add the product to your bag.\"", Phone.ScreenAfter(output, "resume " + Branch("addtobag/NOPE-1/quantity/1")));
            Assert.Contains("Label \"Unable to add the product to your bag.\"", Phone.ScreenAfter(output, "resume " + Branch("addtobag/W-TEE-BLK-M/quantity/0")));
            Assert.Contains("Label \"Your bag is empty\"", Phone.LastScreen(output));
        }

        [Fact]
        public void TheStoreLocatorAndAnInfoPageOpenTheirLinks()
        {
            using var phone = new Phone();

            var output = phone.Start(Onboard + "; tap 9; tap 4; back; tap 6; tap 3");
            // The store locator address must carry the ismobileapp=1 flag, and the info page opens
            // the FAQ.
            Assert.Contains("/pages/en-us/store-locator?ismobileapp=1", Phone.ScreenAfter(output, "tap 4"));
            Assert.Contains("/pages/en-us/faq", Phone.ScreenAfter(output, "tap 3"));
        }
    }
}
