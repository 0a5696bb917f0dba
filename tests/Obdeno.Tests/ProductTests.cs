/*
 * Exercises the product page. Most tests walk onboarding and then a script on a Phone, where
 * steps[i] is the screen printed by the i-th command. One test deserializes a product DTO and
 * calls the API utility and view model directly, with no app run. Another checks the app's stored
 * notify-me record by calling the test server over HTTP with a client-credentials token. Tests in
 * the same xUnit collection never run in parallel with each other.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdeno.Api.Util;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The product page: colour and size, add to bag, reserve in store, notify me, size chart,
    /// video, gallery, outfit, related products and share.
    /// </summary>
    [Collection(InProcessApp.Collection)]
    public class ProductTests
    {
        /// <summary>
        /// Women, Tops, the black Essential Logo Tee.
        /// </summary>
        private const string OpenTee = "tap 3; tap 2; tap 3";

        [Fact]
        public void AProductOpensWithItsImagesPricesColoursAndSizesAndANewColourChangesThem()
        {
            using var phone = new Phone();

            // The colour sheet, then Blush.
            var steps = phone.Walk(OpenTee + "; tap 6; tap 4");
            // steps[2] follows the last tap of OpenTee, so it is the product page as first opened.
            var page = steps[2];
            Assert.Contains("# ProductPage", page);
            // "1/2" means the first of two images is showing.
            Assert.Contains("Carousel 1/2\n      [3] Image W-TEE-BLK-1", page);
            Assert.Contains("Label \"Essential Logo Tee\"", page);
            // The two prices must be adjacent labels, in this order.
            Assert.Contains("Label \"$29.50\"\n    Label \"$14.99\"", page);
            Assert.Contains("Label \"COLOR\"\n      Label \"Black\"", page);
            Assert.Contains("Label \"SIZE\"\n      Label \"XS\"", page);
            // steps[3] is the colour sheet, where the check mark follows the current colour.
            Assert.Contains("Button \"Black\"\n  Label \"✓\"\n  [3] Button \"White\"\n  [4] Button \"Blush\"", steps[3]);
            Assert.Contains("Image W-TEE-PNK-1", steps[4]);
            Assert.Contains("Label \"COLOR\"\n      Label \"Blush\"", steps[4]);
        }

        [Fact]
        public void AOneSizeProductWithoutAColourOrImagesGivesItsSkuAndColours()
        {
            // The product has one size-only variant with no colour value, while its attributes
            // still list one colour.
            var product = JsonConvert.DeserializeObject<OcapiProductDto>(@"{ ""id"": ""A-BAG"", ""variants"": [ { ""product_id"": ""A-BAG-OS"", ""variation_values"": { ""size"": ""OS"" } } ],
                ""variation_attributes"": [ { ""id"": ""color"", ""values"": [ { ""value"": ""BLK"", ""name"": ""Black"" } ] }, { ""id"": ""size"", ""values"": [ { ""value"": ""OS"", ""name"": ""OS"" } ] } ] }");
            // Details are built only from the DTO, so the SKU colour and the colour list come from
            // different parts of it.
            var details = OcapiUtils.GetProductDetailsFromDto(product);
            Assert.Null(details.Skus.Single().Color);
            Assert.Equal("Black", details.Colors.Single().Value);
            // Black is listed but disabled for the SKU, since no variant carries it.
            Assert.False(ColorItemViewModel.GetAvailableColors(details, details.Skus.Single()).Single().IsEnabled);
        }

        [Fact]
        public void AddToBagShowsTheMessageAndTheBagBadgeCountsOne()
        {
            using var phone = new Phone();

            // "tap 9" adds to bag and "tap 1" closes the message, leaving the tabs with their
            // badge.
            var steps = phone.Walk(OpenTee + "; tap 9; tap 1");
            Assert.Contains("# MessagePage", steps[3]);
            Assert.Contains("Label \"Added to bag\"", steps[3]);
            Assert.Contains("Image menu_icon_bag\n    Label \"1\"\n    Label \"Bag\"", steps[4]);
        }

        [Fact]
        public void ASoldOutProductOffersNoAddToBag()
        {
            using var phone = new Phone();

            // Accessories, the Leather Belt.
            var page = phone.Walk("tap 5; tap 2; tap 9").Last();
            Assert.Contains("Label \"Leather Belt\"", page);
            // A sold-out product must show neither purchase button.
            Assert.DoesNotContain("Add to bag", page);
            Assert.DoesNotContain("Notify me", page);
        }

        [Fact]
        public void ReserveListsTheNearbyStoresWithStockOfTheChosenSize()
        {
            using var phone = new Phone();

            // At Herald Square, the black tee in M from a link; Enable location services, Enable;
            // then Blush, of which Fifth Avenue has no M left.
            var steps = phone.Walk("location 40.7484 -73.9857; resume https://outletshop.test-app.example/?af_dp=outletshop-app%3A%2F%2Fshop%2Fproduct%2FW-TEE-BLK-M; tap 14; tap 1; tap 6; tap 4");
            Assert.Contains("Label \"Outlet Shop Fifth Avenue\"", steps[3]);
            Assert.Contains("Label \"Outlet Shop Jersey Gardens\"", steps[3]);
            Assert.DoesNotContain("Outlet Shop Fifth Avenue", steps[5]);
            Assert.Contains("Label \"Outlet Shop Jersey Gardens\"", steps[5]);
        }

        [Fact]
        public void NotifyMeOnAComingSoonProductSendsTheEmailToTheServerAndConfirms()
        {
            using var phone = new Phone();

            // Women, Dresses, the Tiered Maxi Dress; Notify me, the email (sent on done).
            var steps = phone.Walk("tap 3; tap 4; tap 7; tap 9; type 2 ann@example.com");
            Assert.Contains("Button \"Notify me\"", steps[2]);
            Assert.Contains("# NotifyMePage", steps[3]);
            Assert.Contains("# NotifyMeConfirmationPage", steps[4]);
            Assert.Contains("ann@example.com", steps[4]);

            using var http = new HttpClient();
            // A client-credentials token from the test server lets the test read what the app
            // stored.
            var token = http.Send(new HttpRequestMessage(HttpMethod.Post, phone.ServerUrl + "/dwsso/oauth2/access_token")
            {
                Headers = { Authorization = new AuthenticationHeaderValue("Basic", "ZGF0YS1hcGktY2xpZW50OmRhdGEtYXBpLXNlY3JldA==") },
                Content = new StringContent("grant_type=client_credentials", Encoding.UTF8, "application/x-www-form-urlencoded")
            }).Content.ReadAsStringAsync().Result;
            // The record is keyed by the customer's email.
            var request = new HttpRequestMessage(HttpMethod.Get, phone.ServerUrl + "/s/-/dw/data/v19_5/custom_objects/NotifyMeRequests/ann@example.com");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(token)["access_token"]);
            // The record must hold the dress's style id.
            Assert.Contains("W-MAXI-GRN", http.Send(request).Content.ReadAsStringAsync().Result);

            // With a stored record that holds no requests the page confirms too.
            var put = new HttpRequestMessage(HttpMethod.Put, request.RequestUri.ToString().Replace("ann@", "bo@")) { Content = new StringContent("{\"c_notifyMeList\":\"{}\"}", Encoding.UTF8, "application/json") };
            put.Headers.Authorization = request.Headers.Authorization;
            http.Send(put);
            // This second Start is a returning launch, so the script skips onboarding.
            Assert.Contains("# NotifyMeConfirmationPage", Phone.LastScreen(phone.Start("tap 3; tap 4; tap 7; tap 9; type 2 bo@example.com")));
        }

        [Fact]
        public void TheSizeChartTheVideoAndTheGalleryOpen()
        {
            using var phone = new Phone();

            // The navy cardigan: size chart, video, then the gallery from its first image.
            var steps = phone.Walk("tap 3; tap 2; tap 9; tap 8; back; tap 9; back; tap 3");
            Assert.Contains("# SizeChartPage", steps[3]);
            Assert.Contains("WebView ", steps[3]);
            Assert.Contains("# VideoPage", steps[5]);
            // The video address is built from the server URL and the style id.
            Assert.Contains("WebView " + phone.ServerUrl + "/video/media/NA/Style/ECOMM/video/W-CARDI-NVY.mp4", steps[5]);
            Assert.Contains("# ImageGalleryPage", steps[7]);
            Assert.Contains("Carousel 1/2\n    [3] Image W-CARDI-NVY-1", steps[7]);
        }

        [Fact]
        public void TheOutfitPageListsItsProducts()
        {
            using var phone = new Phone();

            // "tap 10" on the tee opens its outfit.
            var outfit = phone.Walk(OpenTee + "; tap 10").Last();
            Assert.Contains("# EnsemblePage", outfit);
            Assert.Contains("Label \"The Weekend Edit\"", outfit);
            Assert.Contains("Label \"Essential Logo Tee\"", outfit);
            Assert.Contains("Label \"High-Rise Skinny Jean\"", outfit);
            Assert.Contains("Label \"Canvas Logo Tote\"", outfit);
        }

        [Fact]
        public void ARelatedProductOpensAnotherProductPage()
        {
            using var phone = new Phone();

            var steps = phone.Walk(OpenTee + "; tap 16");
            // The related list shows its item count, and its first item takes tap index 16.
            Assert.Contains("Label \"More to love 8 ITEMS\"\n    [16] StackLayout\n      Image W-CARDI-NVY-1", steps[2]);
            Assert.Contains("# ProductPage", steps[3]);
            // The opened page is the cardigan's, not the tee's.
            Assert.Contains("Label \"Cozy Knit Cardigan\"\n    [4] StateView", steps[3]);
        }

        [Fact]
        public void ShareHandsTheShareSheetALinkToTheProduct()
        {
            using var phone = new Phone();

            var shared = phone.Walk(OpenTee + "; tap 5").Last();
            // The share sheet gets the product name and a link.
            Assert.Contains("[share] Essential Logo Tee:  https://", shared);
            // The link carries the escaped deep link to the XS SKU, the size the page starts on.
            Assert.Contains("shop%2Fproduct%2FW-TEE-BLK-XS", shared);
        }
    }
}
