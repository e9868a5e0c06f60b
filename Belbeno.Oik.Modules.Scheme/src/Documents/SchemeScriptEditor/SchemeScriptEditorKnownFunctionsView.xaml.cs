/*
 * Code-behind that only builds the XAML content through InitializeComponent and holds no state or
 * logic of its own.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Логика взаимодействия для SchemeScriptEditorKnownFunctionsView.xaml
/// </summary>
public partial class SchemeScriptEditorKnownFunctionsView : UserControl
{
    public SchemeScriptEditorKnownFunctionsView()
    {
        InitializeComponent();
    }
}
