namespace Obdeno
{
    /// <summary>
    /// Mobile API error document.
    /// </summary>
    public class ObdenoErrorResponseDto
    {
        public string Name { get; set; }
        public string Message { get; set; }
    }
}
