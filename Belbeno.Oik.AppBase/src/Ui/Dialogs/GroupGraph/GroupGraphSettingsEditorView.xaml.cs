/*
 * View the group graph settings editor shows; its constructor only loads the XAML layout.
 */
namespace AppBaseNs.Ui.Dialogs.GroupGraph;
public partial class GroupGraphSettingsEditorView
{
    public GroupGraphSettingsEditorView() { InitializeComponent(); }
}
