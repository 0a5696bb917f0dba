/*
 * OCAPI category as Newtonsoft.Json reads it, with its sub-categories nested under Categories.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI category with its subcategories.
    /// </summary>
    public class CategoryDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Thumbnail { get; set; }

        public string Image { get; set; }

        public IEnumerable<CategoryDto> Categories { get; set; }

        /// <summary>
        /// A custom c_ attribute. When the field is missing from the JSON, ShowInMenu stays false.
        /// </summary>
        [JsonProperty("c_showInMenu")]
        public bool ShowInMenu { get; set; }

        [JsonProperty("c_menuCssClass")]
        public string MenuCssClass { get; set; }
    }
}
