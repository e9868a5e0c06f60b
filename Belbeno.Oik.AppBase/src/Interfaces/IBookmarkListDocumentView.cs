/*
 * View contract that lets a bookmark list focus its new-name box.
 */
namespace AppBaseNs.Interfaces
{
    public interface IBookmarkListDocumentView
    {
        void SetFocusToNewNameTextBox();
    }
}
