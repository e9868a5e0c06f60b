// Stand-in for Tin.Core's WpfTreeUtility: finding a visual ancestor of an element by its type name,
// going up at most the given number of levels.
using System.Windows;
using System.Windows.Media;

namespace Tin.Core
{
    public static class WpfTreeUtility
    {
        public static FrameworkElement FindAncestor(DependencyObject start, string typeName, int maxLevels)
        {
            var node = start;
            for (var level = 0; node != null && level < maxLevels; level++)
            {
                node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node);
                if (node is FrameworkElement element && element.GetType().Name == typeName) return element;
            }

            return null;
        }
    }
}
