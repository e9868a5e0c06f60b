/*
 * Code-behind for the bindings document view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimSchemeBindings;

public partial class CimSchemeBindingsDocumentView
{
    public CimSchemeBindingsDocumentView()
    {
        InitializeComponent();
    }
}
