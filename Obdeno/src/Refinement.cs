/*
 * Describes search refinements: a RefinementType, a Refinement with its title, key, options and
 * selected index, and text/value option pairs.
 */
using System.Collections.Generic;
namespace Obdeno
{
    /// <summary>
    /// Members start at 1, so a default RefinementType is 0 and matches no named member.
    /// </summary>
    public enum RefinementType : int
    {
        Category = 1,
        Price = 2,
        Color = 3,
        Size = 4,
        RefinementColor = 5,
        Filter = 6,
        Sort = 7
    }

    /// <summary>
    /// Being a struct, it is copied on assignment. A copy shares the same Options list but has its
    /// own SelectedIndex.
    /// </summary>
    public struct Refinement
    {
        public string Title { get; set; }
        public string Key { get; set; }
        public RefinementType Type { get; set; }
        public List<RefinementOption> Options { get; set; }
        public int SelectedIndex { get; set; }
    }

    public struct RefinementOption
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
