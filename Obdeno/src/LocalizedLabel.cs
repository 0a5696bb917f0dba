namespace Obdeno
{
    /// <summary>
    /// The text of a label in one language.
    /// </summary>
    public class LocalizedLabel
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public string Text { get; set; }
    }
}
