/*
 * Drives the app through Phone.Walk, which runs onboarding first and returns one printed screen
 * per script command, so steps[i] is the screen after the i-th command. Scripts reach the
 * catalogue either by tapping Home tiles and buttons or by starting the app with a link whose
 * af_dp parameter names a products or search route. Assertions read each screen's text rendering:
 * page headers such as "# ShopCategoryPage", Label, Button and Entry lines, and the grid's tiles,
 * which Tiles picks out by image name.
 */
using System.Linq;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The catalogue: categories from a Home tile, the product grid with filter, sort and paging,
    /// the product search, and the search and scan buttons of the Home bar.
    /// </summary>
    public class CatalogueTests
    {
        [Fact]
        public void AHomeTileOpensItsCategoryListAndALeafOpensAGridOfTilesWithNameListAndSalePrice()
        {
            using var phone = new Phone();

            // The first tap opens the category list (steps[0]) and the second opens a leaf's
            // product grid (steps[1]).
            var steps = phone.Walk("tap 3; tap 2");
            Assert.Contains("# CategoryPage", steps[0]);
            Assert.Contains("Label \"Women\"", steps[0]);
            Assert.Contains("Button \"Tops\"", steps[0]);
            Assert.Contains("Button \"Dresses\"", steps[0]);
            Assert.Contains("# ShopCategoryPage", steps[1]);
            // A tile prints its image, then its name, then its prices, each indented six spaces,
            // with the list price before the sale price.
            Assert.Contains("Image W-TEE-BLK-1\n      Label \"Essential Logo Tee\"\n      Label \"$29.50\"\n      Label \"$14.99\"", steps[1]);
            Assert.Contains("Label \"Satin Button Blouse\"\n      Label \"$49.50\"\n", steps[1]);
            Assert.DoesNotContain("Jean", steps[1]);
        }

        [Fact]
        public void AFilterAndASortReloadTheGridInThatOrderWithOnlyTheMatchingProductsAndASecondChangeKeepsTheColour()
        {
            using var phone = new Phone();

            // Tops, then Filter & sort: white, price high to low, Apply; then Filter & sort again:
            // pink and $25 - $50 (no pink top costs that), Apply.
            var steps = phone.Walk("tap 3; tap 2; tap 2; type 2 White; type 5 Price High To Low; tap 7; tap 2; type 2 Pink; type 4 $25 - $50; tap 7");
            // steps[5] follows the first Apply (tap 7) and steps[9] follows the second, after the
            // six commands between them.
            Assert.Contains("# ShopCategoryPage", steps[5]);
            // High-to-low sorting puts the blouse before the tee.
            Assert.Equal(new[] { "W-BLOUSE-IVR-1", "W-TEE-WHT-1" }, Tiles(steps[5]));
            // The grid stays empty under the second filter, and the page's empty-state label says
            // so.
            Assert.Empty(Tiles(steps[9]));
            Assert.Contains("Label \"No products found\"", steps[9]);
        }

        [Fact]
        public void ScrollingPastTheFirstPageLoadsTheNext()
        {
            using var phone = new Phone();

            // Every women's product: twelve colour tiles on the first page, the outfit on the next.
            var steps = phone.Walk("show; scroll; scroll", "https://outletshop.app.example/x?af_dp=outletshop-app://shop/products/women");
            // steps[0] is the screen after "show", and steps[2] is the screen after the second
            // scroll.
            Assert.Equal(12, Tiles(steps[0]).Length);
            Assert.DoesNotContain("SET-WKND-1", steps[0]);
            // The next page is appended to the grid, so the first twelve tiles stay in place.
            Assert.Equal(13, Tiles(steps[2]).Length);
            Assert.Equal("SET-WKND-1", Tiles(steps[2]).Last());
        }

        [Fact]
        public void ASearchShowsTheProductsWhoseNamesHaveTheWordAndANewSearchReplacesThem()
        {
            using var phone = new Phone();

            var steps = phone.Walk("show; type 2 jean", "https://outletshop.app.example/x?af_dp=outletshop-app://search/dress");
            Assert.Contains("# SearchPage", steps[0]);
            Assert.Equal(new[] { "W-DRESS-RED-1", "W-DRESS-BLK-1", "W-MAXI-GRN-1" }, Tiles(steps[0]));
            Assert.Contains("Label \"Wrap Midi Dress\"", steps[0]);
            Assert.Contains("Label \"Tiered Maxi Dress\"", steps[0]);
            // The second search replaces the dress tiles rather than adding to them.
            Assert.Equal(new[] { "W-JEAN-BLU-1", "W-JEAN-BLK-1", "M-JEAN-IND-1", "SET-WKND-1" }, Tiles(steps[1]));
        }

        [Fact]
        public void ASearchWithoutMatchesShowsNoTiles()
        {
            using var phone = new Phone();

            // The search term from the link is shown in the entry in upper case.
            var results = phone.Walk("show", "https://outletshop.app.example/x?af_dp=outletshop-app://search/sweater").Last();
            Assert.Contains("Entry \"SWEATER\"", results);
            Assert.Empty(Tiles(results));
        }

        [Fact]
        public void TheHomeBarSearchesAndItsScanOpensTheProductOfABarcodeOrSaysAnUnknownOneIsNotThere()
        {
            using var phone = new Phone();

            // Search, "hoodie", back; Scan, a product barcode, Continue, back; Scan, an unknown one, Continue.
            var steps = phone.Walk("tap 1; type 2 hoodie; back; tap 2; type 2 012345678905; tap 3; back; tap 2; type 2 000000000000; tap 3");
            Assert.Contains("# SearchPage", steps[0]);
            Assert.Equal(new[] { "M-HOOD-GRY-1", "M-HOOD-BLK-1" }, Tiles(steps[1]));
            // steps[2] is the screen after "back": the Home bar, whose items 1 and 2 are the
            // search and camera buttons that the script taps.
            Assert.Contains("[1] StateView\n      Image search\n    [2] StateView\n      Image outline_photo_camera_black", steps[2]);
            Assert.Contains("# ScanCodePage", steps[3]);
            Assert.Contains("# ProductPage", steps[5]);
            Assert.Contains("Label \"Style W-TEE-BLK-M\"", steps[5]);
            // steps[9] is the screen after the last Continue, ten commands into the script.
            Assert.Contains("Label \"This content is no longer available.\"", steps[9]);
        }

        /// <summary>
        /// The grid's tile images, in order.
        /// </summary>
        private static string[] Tiles(string screen)
        {
            // Keeps the trimmed "Image" lines whose name ends in "-1" and is not a menu icon, and
            // returns the names without the "Image " prefix.
            return screen.Split('\n').Select(line => line.Trim())
                .Where(line => line.StartsWith("Image ") && line.EndsWith("-1") && !line.Contains("menu_icon"))
                .Select(line => line.Substring("Image ".Length)).ToArray();
        }
    }
}
