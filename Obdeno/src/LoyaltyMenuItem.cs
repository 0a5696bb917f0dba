/*
 * Pairs a single Label with a list of LocalizedLabel entries for one menu item.
 */
using System.Collections.Generic;
namespace Obdeno
{
	public class LoyaltyMenuItem
    {
        public string Label { get; set; }
        public List<LocalizedLabel> Labels { get; set; }

    }
}
