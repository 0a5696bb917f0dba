/*
 * Internal contract for building image URLs: adding size and crop options, composing base URLs
 * with image names, stripping query parameters, and making thumbnail or swatch URLs.
 */
namespace Obdeno
{
    interface IImageUrlBuilderImp
    {
        string AddImageUrlSizing(string url, int width, int height, bool enableCrop, bool enableFitCrop);
        string GetImageUrl(string format, string baseUrl, string imageName);
        string StripQueryParameters(string url);
        string GetThumbnailImageUrl(string baseUrl, string imageName);
        string GetImageSwatchUrl(string baseUrl, string imageName);
        string UrlWithParameters(string parametersSource, string addressSource);
    }
}
