using System.Linq;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The wishlist of a logged-in customer: hearts on the product page and the grids, the
    /// Wishlist tab, removal and a size change of a saved item. Jane's list starts with the red
    /// Wrap Midi Dress and the grey hoodie in M.
    /// </summary>
    public class WishlistTests
    {
        /// <summary>
        /// The log-in asked for by a heart: Log in, Jane's email, her password.
        /// </summary>
        private const string LogInJane = "tap 2; type 2 jane@example.com; tap 3; type 3 Password1; tap 5";

        [Fact]
        public void AHeartOnAProductPageFillsOnlyThatPageAndTheProductShowsOnTheWishlistTabAlsoAfterARestart()
        {
            using var phone = new Phone();

            // The black tee, its related navy cardigan, the heart (log in), back to the tee, the
            // Wishlist tab.
            var steps = phone.Walk("tap 3; tap 2; tap 3; tap 16; tap 4; " + LogInJane + "; back; tap 26");
            Assert.Contains("Label \"Cozy Knit Cardigan\"\n    [4] StateView (checked)\n      Image heart_red_fill", steps[9]);
            Assert.Contains("Label \"Essential Logo Tee\"\n    [4] StateView\n      Image heart_grey_no_fill", steps[10]);
            Assert.Equal(new[] { "W-DRESS-RED-1", "M-HOOD-GRY-1", "W-CARDI-NVY-1" }, Tiles(steps[11]));

            var restarted = phone.Start("tap 8");
            Assert.Equal(new[] { "W-DRESS-RED-1", "M-HOOD-GRY-1", "W-CARDI-NVY-1" }, Tiles(Phone.LastScreen(restarted)));
        }

        [Fact]
        public void AHeartOnAGridTileAddsTheProductAndRemovingEveryItemEmptiesTheTab()
        {
            using var phone = new Phone();

            // Women, Tops, the white tee's heart (log in), the Wishlist tab, then each first
            // heart with its confirmation.
            var steps = phone.Walk("tap 3; tap 2; tap 6; " + LogInJane + "; tap 17; tap 2; tap 2; tap 2; tap 2; tap 2; tap 2");
            Assert.Contains("Image W-TEE-WHT-1\n      Label \"Essential Logo Tee\"\n      Label \"$29.50\"\n      Label \"$14.99\"\n      [6] StateView (checked)", steps[7]);
            Assert.Equal(new[] { "W-DRESS-RED-1", "M-HOOD-GRY-1", "W-TEE-WHT-1" }, Tiles(steps[8]));
            Assert.Contains("# ConfirmationModal", steps[9]);
            Assert.Equal(new[] { "M-HOOD-GRY-1", "W-TEE-WHT-1" }, Tiles(steps[10]));
            Assert.Empty(Tiles(steps[14]));
            Assert.Contains("Label \"Your wishlist is empty.\"", steps[14]);

            // The grid's heart is clear again.
            var grid = Phone.LastScreen(phone.Start("tap 3; tap 2"));
            Assert.Contains("Image W-TEE-WHT-1\n      Label \"Essential Logo Tee\"\n      Label \"$29.50\"\n      Label \"$14.99\"\n      [6] StateView\n", grid);
        }

        [Fact]
        public void ChangingTheSizeOfASavedItemKeepsOneEntryWithTheNewSize()
        {
            using var phone = new Phone();

            // The white tee saved from the grid, opened from the Wishlist tab, size M, back.
            var steps = phone.Walk("tap 3; tap 2; tap 6; " + LogInJane + "; tap 17; tap 5; tap 7; tap 4; back; tap 5");
            Assert.Contains("[4] StateView (checked)\n      Image heart_red_fill", steps[9]);
            Assert.Contains("Label \"SIZE\"\n      Label \"XS\"", steps[9]);
            Assert.Equal(new[] { "W-DRESS-RED-1", "M-HOOD-GRY-1", "W-TEE-WHT-1" }, Tiles(steps[12]));
            Assert.Contains("Label \"SIZE\"\n      Label \"M\"", steps[13]);
            Assert.Contains("[4] StateView (checked)", steps[13]);

            var restarted = phone.Start("tap 8; tap 5");
            Assert.Contains("Label \"SIZE\"\n      Label \"M\"", Phone.LastScreen(restarted));
        }

        /// <summary>
        /// The tiles' images, in order.
        /// </summary>
        private static string[] Tiles(string screen)
        {
            return screen.Split('\n').Select(line => line.Trim())
                .Where(line => line.StartsWith("Image ") && line.EndsWith("-1") && line.Contains('-'))
                .Select(line => line.Substring("Image ".Length)).ToArray();
        }
    }
}
