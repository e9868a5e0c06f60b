using System.Windows.Controls;
using Caliburn.Micro;
using Telerik.Windows.Controls;

namespace AppNs.TelerikExtensions
{
    /// <summary>
    /// Caliburn element conventions for the Telerik controls whose default event is not the one of their WPF base:
    /// a message attached to a tree without an event name fires on its selection change.
    /// </summary>
    internal static class TelerikConventions
    {
        public static void Install()
        {
            ConventionManager.AddElementConvention<RadTreeView>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged");
        }
    }
}
