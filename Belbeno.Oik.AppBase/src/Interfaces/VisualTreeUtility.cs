using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AppBaseNs.Interfaces
{
    /// <summary>Walks up the element tree (visual parents, else logical ones).</summary>
    public static class VisualTreeUtility
    {
        /// <summary>
        /// The topmost ancestor of value (null when value has no parent), with the nearest
        /// FrameworkElement from value up (value itself when it is one) in element.
        /// </summary>
        public static DependencyObject GetRoot(DependencyObject value, out FrameworkElement element)
        {
            element = null;
            DependencyObject root = null;
            for (var node = value; node != null; node = GetParent(node))
            {
                if (element == null && node is FrameworkElement frameworkElement)
                    element = frameworkElement;
                if (node != value)
                    root = node;
            }
            return root;
        }

        private static DependencyObject GetParent(DependencyObject node)
        {
            if (node is Visual || node is Visual3D)
                return VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node);
            return LogicalTreeHelper.GetParent(node);
        }
    }
}
