/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

internal partial class OperjToolsView : UserControl
{
    public OperjToolsView()
    {
        InitializeComponent();
    }
}
