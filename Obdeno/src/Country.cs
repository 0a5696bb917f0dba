/*
 * Describes a country by name, code and flag image, with lists of its languages and states that
 * start out null.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public class Country
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string FlagImage { get; set; }
        public List<Language> Languages { get; set; }
        public List<State> States { get; set; }
    }
}
