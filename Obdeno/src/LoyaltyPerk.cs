/*
 * A perk with an id, name and LevelId, and a list of LocalizedLabel entries.
 */
using System.Collections.Generic;
namespace Obdeno
{
	public class LoyaltyPerk
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LevelId { get; set; }
        public List<LocalizedLabel> Labels { get; set; }
    }
}
