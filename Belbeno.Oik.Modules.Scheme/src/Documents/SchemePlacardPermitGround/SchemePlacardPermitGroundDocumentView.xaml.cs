/*
 * Code-behind for a WPF user control; its constructor only builds the XAML-declared layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardPermitGround;

public partial class SchemePlacardPermitGroundDocumentView : UserControl
{
    public SchemePlacardPermitGroundDocumentView()
    {
        InitializeComponent();
    }
}
