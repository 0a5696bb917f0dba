/*
 * Mutable bag of browse inputs: category id, search text, refinements and a nullable page number.
 */
using System.Collections.Generic;

namespace Obdeno
{
    public class BrowseGroupParameters
    {
        public string CategoryId { get; set; }

        public string SearchCriteria { get; set; }

        public IEnumerable<Refinement> Refine { get; set; }

        public int? PageNumber { get; set; }
    }
}
