/*
 * Code-behind for the shape general view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class ShapeGeneralView : UserControl
    {
        public ShapeGeneralView() { InitializeComponent(); }
    }
}
