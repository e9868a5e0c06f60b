/*
 * Code-behind that only builds the XAML content through InitializeComponent and keeps no state or
 * logic.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Логика взаимодействия для SchemeScriptEditorKnownTmFlagsView.xaml
/// </summary>
public partial class SchemeScriptEditorKnownTmFlagsView : UserControl
{
    public SchemeScriptEditorKnownTmFlagsView()
    {
        InitializeComponent();
    }
}
