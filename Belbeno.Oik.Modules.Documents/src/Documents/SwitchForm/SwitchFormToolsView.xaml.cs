/*
 * Code-behind for the view that SwitchFormTools uses; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm
{
    internal partial class SwitchFormToolsView : UserControl
    {
        public SwitchFormToolsView()
        {
            InitializeComponent();
        }
    }
}
