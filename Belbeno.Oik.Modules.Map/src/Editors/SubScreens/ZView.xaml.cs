/*
 * Code-behind for the Z view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class ZView : UserControl
    {
        public ZView() { InitializeComponent(); }
    }
}
