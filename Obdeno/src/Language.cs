/*
 * Describes a language by its id and name, with a PriceFormat string.
 */
namespace Obdeno
{
    public class Language
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PriceFormat { get; set; }
    }
}
