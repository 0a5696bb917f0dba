/*
 * Names a region and lists the countries in it.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public class Region
    {
        public string Name { get; set; }
        public List<Country> Countries { get; set; }
    }
}
