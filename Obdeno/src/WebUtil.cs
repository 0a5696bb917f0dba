using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Opens configured links and shares products. An in-app link (with the brand's action
    /// prefix) goes to DeepLinkService; any other link opens in the browser.
    /// </summary>
    public static class WebUtil
    {
        private static DeepLinkService DeepLinkService => AppContainer.Resolve<DeepLinkService>();
        private static IBrowserService Browser => AppContainer.Resolve<IBrowserService>();
        private static ILinkService LinkService => AppContainer.Resolve<ILinkService>();
        private static IShareService ShareService => AppContainer.Resolve<IShareService>();

        /// <summary>
        /// linkId names a configured web link of the current region and language.
        /// </summary>
        public static async void OpenLink(string linkId)
        {
            var url = StaticConfigurationManager.GetLink(linkId);
            if (DeepLinkService.IsActionValid(url))
            {
                await DeepLinkService.Handle(url);
            }
            else if (url != null)
            {
                Browser.OpenUrl(url);
            }
        }

        /// <summary>
        /// Shares a Branch short link whose deep link opens the product page.
        /// </summary>
        public static async Task ShareProduct(ProductDetails product)
        {
            var deepLink = $"{BrandUris.ActionPrefix}//shop/product/{product.Code}";
            var imageUrl = ImageUrlBuilder.GetThumbnailImageUrl(product.BaseImageUrl, product.GetDefaultSku()?.Image);
            var link = await LinkService.GenerateLink(deepLink, product.Name, product.Description, imageUrl);
            await ShareService.Share(product.Name, link);
        }
    }
}
