using System;
using System.Reflection;

namespace Obdeno
{
    /// <summary>
    /// Names the label key of an enum value, so the value's text comes from the localized labels.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizationKeyAttribute : Attribute
    {
        public LocalizationKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>
        /// The key on the enum value's field, or null when the value has none (or is not a named
        /// value).
        /// </summary>
        public static string GetLocalizationKey(Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<LocalizationKeyAttribute>()?.Key;
        }
    }
}
