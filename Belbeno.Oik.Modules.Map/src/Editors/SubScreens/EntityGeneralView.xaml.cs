/*
 * Code-behind for the entity general view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class EntityGeneralView : UserControl
    {
        public EntityGeneralView() { InitializeComponent(); }
    }
}
