/*
 * Code-behind for the polyline-specific view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class SpecificScreen4PolylineView : UserControl
    {
        public SpecificScreen4PolylineView() { InitializeComponent(); }
    }
}
