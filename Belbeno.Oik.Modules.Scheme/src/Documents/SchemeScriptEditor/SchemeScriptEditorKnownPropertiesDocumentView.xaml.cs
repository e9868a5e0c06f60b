/*
 * Code-behind for a WPF user control; the constructor only builds the XAML-declared content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

public partial class SchemeScriptEditorKnownPropertiesDocumentView : UserControl
{
    public SchemeScriptEditorKnownPropertiesDocumentView()
    {
        InitializeComponent();
    }
}
