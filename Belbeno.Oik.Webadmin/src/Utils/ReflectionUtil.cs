/*
 * Closes an open generic definition over the given type arguments and instantiates the result
 * through Activator, passing the arguments to the matching constructor. The single-type overload
 * wraps its type in a one-element array.
 */
using System;

namespace Belbeno.Oik.Webadmin.Utils {
    public static class ReflectionUtil {
        public static object CreateGeneric(Type generic, Type innerTypes, params object[] args) {
            return CreateGeneric(generic, new Type[] { innerTypes }, args);
        }

        public static object CreateGeneric(Type generic, Type[] innerTypes, params object[] args) {
            Type specificType = generic.MakeGenericType(innerTypes);
            return CreateObjectInstance(specificType, args);
        }

        public static object CreateObjectInstance(Type type, params object[] args) {
            return Activator.CreateInstance(type, args);
        }
    }
}
