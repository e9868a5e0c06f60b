/*
 * Code-behind for the line-specific view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class SpecificScreen4LineView : UserControl
    {
        public SpecificScreen4LineView() { InitializeComponent(); }
    }
}
