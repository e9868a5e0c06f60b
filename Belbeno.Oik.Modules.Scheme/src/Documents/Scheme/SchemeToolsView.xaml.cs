/*
 * Code-behind for an internal WPF control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

internal partial class SchemeToolsView : UserControl
{
    public SchemeToolsView()
    {
        InitializeComponent();
    }
}
