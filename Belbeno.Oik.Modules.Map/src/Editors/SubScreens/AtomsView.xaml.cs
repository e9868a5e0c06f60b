/*
 * Code-behind for the atoms sub-screen view; it only loads its XAML.
 */
using System.Windows.Controls;


namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class AtomsView : UserControl
    {
        public AtomsView() { InitializeComponent(); }
    }
}
