// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the visual-tree helpers ChildrenOfType/ParentOfType.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>All visual descendants of type T, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T t) yield return t;
                foreach (var d in child.ChildrenOfType<T>()) yield return d;
            }
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest visual ancestor of type T.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var d = element == null ? null : VisualTreeHelper.GetParent(element); d != null; d = VisualTreeHelper.GetParent(d))
                if (d is T t) return t;
            return null;
        }
    }
}
