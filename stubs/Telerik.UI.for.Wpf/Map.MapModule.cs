// Stand-in for Telerik UI for WPF (RadMap): the selection calls of the visualization layer with
// their flag, and RadToolTipService (the tooltip of an element, through the WPF ToolTipService).
using System.Windows;

namespace Telerik.Windows.Controls.Map
{
    public partial class VisualizationLayer
    {
        /// <summary>Selects the item; with clearSelection the other items are unselected first.</summary>
        public void Select(object item, bool clearSelection)
        {
            if (clearSelection) ClearSelection();
            Select(item);
        }

        /// <summary>Unselects every item (the flag asks for the items' look to follow, which it always does here).</summary>
        public void ClearSelection(bool updateItems) => ClearSelection();
    }
}

namespace Telerik.Windows.Controls
{
    public static class RadToolTipService
    {
        public static void SetToolTipContent(DependencyObject element, object content) => System.Windows.Controls.ToolTipService.SetToolTip(element, content);
    }
}
