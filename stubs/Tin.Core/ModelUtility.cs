// Stand-in for Tin.Core's ModelUtility: finding, from a model, the nearest model of a kind (or that
// provides a service) up its chain of Caliburn parents (IChild.Parent), starting with the model itself.
using Caliburn.Micro;

namespace Tin.Core
{
    public static class ModelUtility
    {
        public static T FindAncestor<T>(object start) where T : class
        {
            for (var node = start; node != null; node = (node as IChild)?.Parent)
            {
                if (node is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>The nearest model up the chain from start (itself first) that provides the service T.</summary>
        public static bool TryFindService<T>(object start, out T service) where T : class
        {
            service = FindAncestor<T>(start);
            return service != null;
        }
    }

    public static class ModelUtilityExtensions
    {
        public static T FindAncestor<T>(this object start) where T : class => ModelUtility.FindAncestor<T>(start);
    }
}
