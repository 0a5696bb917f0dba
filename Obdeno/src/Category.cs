using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// A catalogue category; a PARENT has sub-categories, a LEAF lists products.
    /// </summary>
    public class Category
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TileImageUrl { get; set; }
        public string HeroImageUrl { get; set; }
        public CategoryType Type { get; set; }
        public IEnumerable<Category> SubCategories { get; set; }

        /// <summary>
        /// Whether the category has sub-categories.
        /// </summary>
        public enum CategoryType
        {
            PARENT,
            LEAF
        }
    }
}
