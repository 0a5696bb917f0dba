/*
 * Forwards image URL calls to one ImageUrlBuilderImp instance shared by all callers.
 */
namespace Obdeno
{
    /// <summary>
    /// Static access to the image URL builder.
    /// </summary>
    public static class ImageUrlBuilder
    {
        private static readonly IImageUrlBuilderImp Builder = new ImageUrlBuilderImp();

        public static string GetThumbnailImageUrl(string baseUrl, string image)
            => Builder.GetThumbnailImageUrl(baseUrl, image);

        /// <summary>
        /// The int cast truncates: a width of 120.9 becomes 120, and 0.7 becomes 0, which leaves
        /// that side free.
        /// </summary>
        public static string AddImageUrlSizing(string url, double width, double height, bool enableCrop, bool enableFitCrop)
            => Builder.AddImageUrlSizing(url, (int)width, (int)height, enableCrop, enableFitCrop);
    }
}
