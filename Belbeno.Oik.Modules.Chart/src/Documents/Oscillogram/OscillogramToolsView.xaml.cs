/*
 * Code-behind for the toolbar view that OscillogramTools pairs with its document.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram;

internal partial class OscillogramToolsView : UserControl
{
    /// <inheritdoc />
    public OscillogramToolsView()
    {
        // Builds the controls declared in the matching XAML.
        InitializeComponent();
    }
}
