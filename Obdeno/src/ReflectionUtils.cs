using System;

namespace Obdeno
{
    /// <summary>
    /// Type checks used by the JSON converters.
    /// </summary>
    public static class ReflectionUtils
    {
        /// <summary>
        /// True for Nullable&lt;T&gt; types such as int?.
        /// </summary>
        public static bool IsNullableType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
}
