/*
 * Describes a loyalty rewards entry with its text, links, position, image URLs and a
 * TileTappedCommand. LoyaltyItemImageUrl pairs an image text with an id and a language.
 */
using System.Collections.Generic;
using System.Windows.Input;
namespace Obdeno
{
	public class LoyaltyRewardsList
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tile { get; set; }
        public string Link { get; set; }
        public string DeepLink { get; set; }
        public string ImageUrl { get; set; }
        public int Position { get; set; }
        public List<LoyaltyItemImageUrl> ImageUrls { get; set; }
        public ICommand TileTappedCommand { get; set; }
        /// <summary>
        /// Setting ImageUrls here means a newly built entry can take Add calls without a null
        /// check, unless the list is later replaced with null.
        /// </summary>
        public LoyaltyRewardsList()
        {
            ImageUrls = new List<LoyaltyItemImageUrl>();
        }

    }

    public class LoyaltyItemImageUrl
    {
        public string Text { get; set; }
        public string Id { get; set; }
        public string Language { get; set; }
    }
}
