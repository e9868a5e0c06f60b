/*
 * View contract that lets callers move focus to its new-name text box.
 */
namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

public interface IBarsTemplateListView
{
    void SetFocusToNewNameTextBox();
}
