/*
 * Code-behind for the rectangle-specific view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class SpecificScreen4RectangleView : UserControl
    {
        public SpecificScreen4RectangleView() { InitializeComponent(); }
    }
}
