using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Extension methods shared across the app.
    /// </summary>
    public static class ObdenoExtensions
    {
        /// <summary>
        /// The top of the stack, or default(T) when it is empty.
        /// </summary>
        public static T PeekOrDefault<T>(this Stack<T> stack) => stack.Count > 0 ? stack.Peek() : default(T);

        /// <summary>
        /// Replaces every occurrence of oldValue using the given comparison.
        /// </summary>
        public static string ReplaceWith(this string s, string oldValue, string newValue, StringComparison comparison = StringComparison.Ordinal)
        {
            int index = s.IndexOf(oldValue, comparison);
            while (index >= 0)
            {
                s = s.Substring(0, index) + newValue + s.Substring(index + oldValue.Length);
                index = s.IndexOf(oldValue, index + newValue.Length, comparison);
            }
            return s;
        }

        /// <summary>
        /// Selects the item shown as value (ToString: a color's value, a size's full size), or
        /// else the one shown as fallbackValue, and deselects all others.
        /// </summary>
        public static void SetSelected<T>(this IEnumerable<T> items, string value, string fallbackValue = null) where T : ActionSheetItemViewModel
        {
            var selected = items.FirstOrDefault(i => i.ToString() == value) ?? items.FirstOrDefault(i => i.ToString() == fallbackValue);
            foreach (var item in items)
            {
                item.IsSelected = ReferenceEquals(item, selected);
            }
        }

        /// <summary>
        /// The SKU matching both criteria, or else the first matching the primary one.
        /// </summary>
        public static Sku GetCurrentSku(this IEnumerable<Sku> skus, Func<Sku, bool> primary, Func<Sku, bool> secondary)
            => skus.FirstOrDefault(s => primary(s) && secondary(s)) ?? skus.FirstOrDefault(primary);

        public static string GetLocalizedName(this Gender gender)
            => LocalizationService.GetText(LocalizationKeyAttribute.GetLocalizationKey(gender));
    }
}
