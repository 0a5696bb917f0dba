using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// A product colour: Code is the colour code, Value the name shown, with its images and
    /// swatches.
    /// </summary>
    public class ProductColorDefinition
    {
        public string Code { get; set; }
        public string Value { get; set; }
        public IEnumerable<string> Images { get; set; }
        public IEnumerable<string> Swatches { get; set; }
    }
}
