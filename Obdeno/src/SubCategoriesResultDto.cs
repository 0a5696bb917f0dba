using System.Collections.Generic;

namespace Obdeno
{
    /// <summary>
    /// OCAPI result of a category list request such as categories/(root).
    /// </summary>
    public class SubCategoriesResultDto
    {
        public IEnumerable<CategoryListEntryDto> Data { get; set; }

        /// <summary>
        /// A requested category; only its subcategories are read.
        /// </summary>
        public class CategoryListEntryDto
        {
            public IEnumerable<CategoryDto> Categories { get; set; }
        }
    }
}
