using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// Image URLs under the image base URL (StaticConfigurationManager.ImageBaseUrl): product
    /// images are "{base}upload/f_auto,q_auto/NA/Style/ECOMM/{name}", as the bag builds them;
    /// sizing is a query string (w, h, crop, fit).
    /// </summary>
    class ImageUrlBuilderImp : IImageUrlBuilderImp
    {
        private const string PRODUCT_IMAGE_FORMAT = "{0}upload/f_auto,q_auto/NA/Style/ECOMM/{1}";
        private const string SWATCH_IMAGE_FORMAT = "{0}upload/f_auto,q_auto/NA/Swatch/ECOMM/{1}";

        /// <summary>
        /// A width or height of 0 leaves that side free.
        /// </summary>
        public string AddImageUrlSizing(string url, int width, int height, bool enableCrop, bool enableFitCrop)
        {
            var parameters = new List<string>();
            if (width > 0)
                parameters.Add($"w={width}");
            if (height > 0)
                parameters.Add($"h={height}");
            if (enableCrop)
                parameters.Add("crop=true");
            if (enableFitCrop)
                parameters.Add("fit=crop");

            return parameters.Count == 0 ? url : $"{StripQueryParameters(url)}?{string.Join("&", parameters)}";
        }

        public string GetImageUrl(string format, string baseUrl, string imageName)
            => string.Format(format, baseUrl, imageName);

        public string StripQueryParameters(string url)
        {
            int index = url.IndexOf('?');
            return index < 0 ? url : url.Substring(0, index);
        }

        public string GetThumbnailImageUrl(string baseUrl, string imageName)
            => GetImageUrl(PRODUCT_IMAGE_FORMAT, baseUrl, imageName);

        public string GetImageSwatchUrl(string baseUrl, string imageName)
            => GetImageUrl(SWATCH_IMAGE_FORMAT, baseUrl, imageName);

        /// <summary>
        /// The address of addressSource with the query string of parametersSource.
        /// </summary>
        public string UrlWithParameters(string parametersSource, string addressSource)
        {
            int index = parametersSource.IndexOf('?');
            return StripQueryParameters(addressSource) + (index < 0 ? string.Empty : parametersSource.Substring(index));
        }
    }
}
