/*
 * Looks up the video spec for a product style from a JSON list named after the style id. It
 * returns the first resource, or null when the list is empty or any error occurs.
 */
namespace Obdeno
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class VideoResourceApi : IVideoResourceApi
    {
        public async Task<ProductVideoResourceDto> GetVideoResourceSpec(string styleId)
        {
            try
            {
                var base_url = StaticConfigurationManager.GetStaticValue("video_spec_base_url") ?? "https://img.retailer.example/video/list/";
                // With style id 123 the resource is "NA-ECOMM-123.json", appended to the
                // configured base URL or to the built-in default.
                var resource = $"NA-ECOMM-{styleId}.json";

                var response = await HttpHelper.ExecuteRequest<ProductVideoSpecDto>(base_url, resource);

                return response?.Resources?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.LogError($"error egtting video resource spec", ex);
            }

            return null;
        }
    }
}
