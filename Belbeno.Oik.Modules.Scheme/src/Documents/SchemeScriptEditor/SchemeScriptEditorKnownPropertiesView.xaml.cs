/*
 * Code-behind that only builds the XAML content through InitializeComponent and holds no state or
 * logic of its own.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Логика взаимодействия для SchemeScriptEditorKnownPropertiesView.xaml
/// </summary>
public partial class SchemeScriptEditorKnownPropertiesView : UserControl
{
    public SchemeScriptEditorKnownPropertiesView()
    {
        InitializeComponent();
    }
}
