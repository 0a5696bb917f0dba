using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// An entry of the profile ("more") menu with its label in each language; ParentId nests it.
    /// </summary>
    public class MoreItem
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public List<LocalizedLabel> Labels { get; set; }
    }
}
