/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacards;

public partial class SchemePlacardsDocumentView : UserControl
{
    public SchemePlacardsDocumentView()
    {
        InitializeComponent();
    }
}
