/*
 * View contract that lets callers move focus to its new-name text box.
 */
namespace AppBaseNs.Interfaces;

public interface IBookmarkListView
{
    void SetFocusToNewNameTextBox();
}
