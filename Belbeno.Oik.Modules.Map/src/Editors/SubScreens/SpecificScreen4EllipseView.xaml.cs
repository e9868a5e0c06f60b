/*
 * Code-behind for the ellipse-specific view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class SpecificScreen4EllipseView : UserControl
    {
        public SpecificScreen4EllipseView() { InitializeComponent(); }
    }
}
