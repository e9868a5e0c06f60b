using System.Windows;
using System.Windows.Media;

namespace AppBaseNs.Interfaces
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The first element below parent in the visual tree (depth first) whose Name is childName;
        /// null when there is none.
        /// </summary>
        public static DependencyObject FindChild(this DependencyObject parent, string childName)
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement fe && fe.Name == childName)
                    return child;
                var found = child.FindChild(childName);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
