namespace Obdeno
{
    /// <summary>
    /// Dictionary key of a label text: the label key in one language; equal by both.
    /// </summary>
    public class InternationalizationKey
    {
        public InternationalizationKey(string key, string language)
        {
            Key = key;
            Language = language;
        }

        public string Key { get; }
        public string Language { get; }

        public override bool Equals(object obj) => obj is InternationalizationKey other && Key == other.Key && Language == other.Language;

        public override int GetHashCode() => ((Key?.GetHashCode() ?? 0) * 397) ^ (Language?.GetHashCode() ?? 0);
    }
}
