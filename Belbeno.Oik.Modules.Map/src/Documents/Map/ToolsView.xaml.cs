/*
 * Code-behind for the tools panel; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.Map;

internal partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
