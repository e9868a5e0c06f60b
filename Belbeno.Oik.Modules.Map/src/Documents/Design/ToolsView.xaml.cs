using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.Design;

/// <summary>
/// Designer tools view.
/// </summary>
internal partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
