using System;

namespace Belbeno.Oik.Utils
{
    /// <summary>
    /// Preconditions: Requires.Arg checks a method's arguments (ArgumentNullException),
    /// Requires.Reference checks a field or view the object needs set by now (InvalidOperationException).
    /// </summary>
    public static class Requires
    {
        public static class Arg
        {
            public static void NotNull(object value, string name)
            {
                if (value == null) throw new ArgumentNullException(name);
            }
        }

        public static class Reference
        {
            public static void NotNull(object value, string name)
            {
                if (value == null) throw new InvalidOperationException($"{name} is not set");
            }
        }
    }
}
