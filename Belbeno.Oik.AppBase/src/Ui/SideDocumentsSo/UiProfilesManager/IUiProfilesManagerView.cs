/*
 * View contract that lets callers move focus to its new-name text box.
 */
namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager;

public interface IUiProfilesManagerView
{
    void SetFocusToNewNameTextBox();
}
