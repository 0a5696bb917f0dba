/*
 * Plain data for one tile: its language, name, link and image URL, all strings, with no behaviour
 * of their own.
 */
using Akavache;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obdeno
{
    public class LoyaltyChallengeTile
    {
        public string Language { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public string ImageUrl { get; set; }
    }
}
