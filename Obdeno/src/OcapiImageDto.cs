namespace Obdeno
{
    /// <summary>
    /// OCAPI image.
    /// </summary>
    public class OcapiImageDto
    {
        public string Link { get; set; }
    }
}
