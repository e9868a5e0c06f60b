using System.Windows.Controls;
using DotNetKit.Windows;
using ExtraEditControls;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class EntityGeneralView : UserControl
    {
        /// <summary>
        /// View for EntityGeneralScreen, chosen by OverrideViewType.
        /// </summary>
        public EntityGeneralView() { }
    }
}
