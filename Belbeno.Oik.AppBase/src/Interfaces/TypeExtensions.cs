using System;
using System.Collections.Generic;
using System.Linq;

namespace AppBaseNs.Interfaces
{
    public static class TypeExtensions
    {
        /// <summary>The type's attributes of type T (with those of its base types when inherit).</summary>
        public static IEnumerable<T> GetAttributes<T>(this Type type, bool inherit) where T : Attribute =>
            type.GetCustomAttributes(typeof(T), inherit).OfType<T>();
    }
}
