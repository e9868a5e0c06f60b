namespace AppBaseNs.Ui.Dialogs.GroupGraph;
public partial class GroupGraphSettingsEditorView
{
    /// <summary>
    /// Has no InitializeComponent call, so markup content is not loaded.
    /// </summary>
    public GroupGraphSettingsEditorView() { }
}
